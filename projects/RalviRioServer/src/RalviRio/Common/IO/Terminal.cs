/*
 * Routes console-style output from server work to remote clients that poll for it by terminal id.
 * A client creates a terminal and gets a random Guid, and the worker thread binds to it with
 * SetTerminal. After that, the static write, progress, indentation and cancellation calls on that
 * thread go to the bound TerminalInstance, and on unbound threads they do nothing. Each instance
 * queues messages under its own lock and wakes a waiting GetMessages call when one arrives. The
 * shared registry is guarded by locking the dictionary, and terminals idle for more than 15
 * minutes are dropped whenever a new one is created.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

#pragma warning disable 1591

namespace RalviRio.Common.IO
{
    /// <summary>
    /// This static class provides the server access to any connected terminal.
    /// </summary>
    public static class Terminal
    {
        /// <summary>
        /// ThreadStatic gives every thread its own binding, so two workers can write to different
        /// terminals through the same static methods; a thread keeps its binding until
        /// RemoveTerminal clears it.
        /// </summary>
        [ThreadStatic]
        private static TerminalInstance instance;

        /// <summary>
        /// Shared by all threads; every read and change of it happens inside lock (instances).
        /// </summary>
        private static Dictionary<Guid, TerminalInstance> instances = new Dictionary<Guid, TerminalInstance>();

        public static Guid CreateTerminal()
        {
            // The id comes from 16 random bytes and is not derived from earlier ids; it is the
            // only key clients use to reach their output.
            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            byte[] buffer = new byte[16];
            rng.GetBytes(buffer);
            rng.Dispose();
            Guid id = new Guid(buffer);

            TerminalInstance ti = new TerminalInstance(id);
            // Cleanup and insertion share one lock, so no reader sees the dictionary mid-change;
            // idle terminals are removed only here, so stale ones remain until another terminal is
            // created.
            lock (instances)
            {
                CleanUpTerminals();
                instances.Add(id, ti);
            }

            return id;
        }

        /// <summary>
        /// Remove terminals that have been unused for 15 minutes.
        /// </summary>
        private static void CleanUpTerminals()
        {
            DateTime now = DateTime.UtcNow;
            // A terminal last touched 16 minutes ago has an access time before this cutoff and is
            // removed, while one touched 14 minutes ago stays; AddMessage, GetMessages, Cancel and
            // cancellation checks all reset the clock.
            DateTime before = now.AddMinutes(-15);
            // Ids are collected first and removed in a second loop, because removing from a
            // dictionary while enumerating its Values throws.
            List<Guid> removeIDs = new List<Guid>();
            foreach (TerminalInstance ti in instances.Values)
            {
                if (ti.LastAccessTimeUtc < before)
                {
                    removeIDs.Add(ti.TerminalID);
                }
            }

            foreach (Guid removeID in removeIDs)
            {
                instances.Remove(removeID);
            }
        }

        /// <summary>
        /// Gets the terminal instance associated with the id.
        /// </summary>
        private static TerminalInstance GetTerminalInstance(Guid terminalId)
        {
            // Returns null when the id was never created or has been removed; every caller treats
            // null as no terminal.
            lock (instances)
            {
                TerminalInstance ti;
                instances.TryGetValue(terminalId, out ti);
                return ti;
            }
        }

        /// <summary>
        /// Returns null for an unknown or expired id, an empty array when the wait times out, and
        /// otherwise the queued messages in the order they were added.
        /// </summary>
        public static TerminalMessage[] GetMessages(Guid terminalId, int millisecondsTimeout, bool remove)
        {
            TerminalInstance ti = GetTerminalInstance(terminalId);
            if (ti == null)
            {
                return null;
            }

            return ti.GetMessages(millisecondsTimeout, remove);
        }

        /// <summary>
        /// Cancel the terminal id.
        /// </summary>
        public static void Cancel(Guid terminalId)
        {
            // Only sets a flag; the work stops at its next ThrowIfCancellationRequested call, and
            // an unknown id is ignored.
            TerminalInstance ti = GetTerminalInstance(terminalId);
            if (ti != null)
            {
                ti.Cancel();
            }
        }

        /// <summary>
        /// After removal, GetMessages and Cancel no longer find the id, but a thread still bound to
        /// the instance keeps writing to it.
        /// </summary>
        public static void RemoveTerminalInstance(Guid terminalId)
        {
            lock (instances)
            {
                instances.Remove(terminalId);
            }
        }

        public static bool SetTerminal(Guid terminalId)
        {
            // Guid.Empty counts as no terminal and leaves the thread's current binding unchanged.
            if (terminalId.Equals(Guid.Empty))
            {
                return false;
            }

            TerminalInstance ti = GetTerminalInstance(terminalId);
            if (ti != null)
            {
                // Binds the instance to this thread and registers it as a long-running task;
                // RemoveTerminal later disposes that registration and clears the binding.
                Terminal.instance = ti;
                instance.AttachWriterEvents();
                return true;
            }
            return false;
        }

        public static void WriteLine(string value)
        {
            DebugLog.Info("Teminal.WriteLine( {0} )", value);

            // Lines sent this way are not indented; only AddWriteLine applies the indentation
            // level.
            TerminalInstance instance = Terminal.instance;
            if (instance != null)
            {
                instance.AddMessage(new WriteLineMessage(value));
            }
        }

        public static void SetDependentProgressCurrent(int? current)
        {
            TerminalInstance instance = Terminal.instance;
            if (instance != null)
            {
                instance.SetDependentProgressCurrent(current);
            }
        }

        public static void SetDependentProgressMessage(string value)
        {
            TerminalInstance instance = Terminal.instance;
            if (instance != null)
            {
                instance.SetDependentProgressMessage(value);
            }
        }

        public static void EndOfOutput()
        {
            DebugLog.Info("Teminal.EndOfOutput");

            TerminalInstance instance = Terminal.instance;
            if (instance != null)
            {
                instance.AddMessage(EndOfOutputMessage.Instance);
            }
        }

        public static IDisposable IncreaseIndentation()
        {
            TerminalInstance instance = Terminal.instance;
            if (instance != null)
            {
                return instance.IncreaseIndentation();
            }

            // Without a bound terminal, a handle holding null is returned, so callers can always
            // dispose the result in a using block and nothing happens.
            return new AutoCallingIndentationHandle(null);
        }

        /// <summary>
        /// On a thread without a terminal this never throws, so such work cannot be cancelled
        /// through this class.
        /// </summary>
        public static void ThrowIfCancellationRequested()
        {
            TerminalInstance instance = Terminal.instance;
            if (instance != null)
            {
                instance.ThrowIfCancellationRequested();
            }
        }

        public static bool IsCancellationRequested
        {
            get
            {
                TerminalInstance instance = Terminal.instance;
                return instance != null && instance.IsCancellationRequested;
            }
        }

        /// <summary>
        /// Disposes the task registration, optionally queues the end-of-output marker so the
        /// polling client knows no more output follows, and unbinds the thread; the instance stays
        /// in the registry until it expires or RemoveTerminalInstance runs.
        /// </summary>
        public static void RemoveTerminal(bool remove = true)
        {
            if (instance != null)
            {
                instance.CleanUp();
                if (remove)
                {
                    instance.AddMessage(EndOfOutputMessage.Instance);
                }
            }
            instance = null;
        }

        /// <summary>
        /// The returned delegate captures the current instance, so it keeps writing to that
        /// terminal from any thread even after this thread is unbound; without a terminal it
        /// discards every line.
        /// </summary>
        public static WriteLineCallback GetTerminalWriteLineCallback()
        {
            if (instance != null)
            {
                return instance.AddWriteLine;
            }
            else
            {
                return dummy => { };
            }
        }

        #region Public Types
        /// <summary>
        /// Represents a terminal instance that can receive and send back data to other clients.
        /// </summary>
        private sealed class TerminalInstance : ILongRunningTask
        {
            private Guid terminalid;
            /// <summary>
            /// Guarded by syncLock; GetMessages copies it and then either clears it or leaves it as
            /// it is.
            /// </summary>
            private List<TerminalMessage> messages = new List<TerminalMessage>();
            private object syncLock = new object();
            private bool isCanceled;
            /// <summary>
            /// Read by CleanUpTerminals through LastAccessTimeUtc to decide when the terminal
            /// expires.
            /// </summary>
            private DateTime lastAccessTimeUtc;
            private IDisposable taskHandle;
            private int? dependentProgressCurrent;
            private string dependentProgressMessage;
            /// <summary>
            /// Nesting depth used by AddWriteLine, raised and lowered through
            /// AutoCallingIndentationHandle.
            /// </summary>
            private int indentation;

            #region Public Instance Constructors

            internal TerminalInstance( Guid terminalid )
            {
                this.terminalid = terminalid;
                // Setting the time at creation lets a new terminal live at least 15 minutes even
                // if it is never polled.
                TouchAccessTime();
            }
            #endregion

            #region Public Instance Properties

            public Guid TerminalID
            {
                get { return terminalid; }
            }

            public DateTime LastAccessTimeUtc
            {
                get
                {
                    lock (syncLock)
                    {
                        return lastAccessTimeUtc;
                    }
                }
            }
            #endregion

            /// <summary>
            /// Updates the last access time
            /// </summary>
            private void TouchAccessTime()
            {
                // Callers hold syncLock, except the constructor, where no other thread can see the
                // instance yet.
                lastAccessTimeUtc = DateTime.UtcNow;
            }

            #region Public Instance Methods

            public void AddMessage(TerminalMessage message)
            {
                lock (syncLock)
                {
                    TouchAccessTime();
                    messages.Add(message);
                    // Pulse wakes one thread waiting in GetMessages and has to run while syncLock
                    // is held, as Monitor requires.
                    Monitor.Pulse(syncLock);
                }
            }

            public TerminalMessage[] GetMessages(int millisecondsTimeout, bool remove)
            {
                lock (syncLock)
                {
                    TouchAccessTime();
                    // With messages queued the wait is skipped. With none, Wait releases the lock
                    // so AddMessage can enter and takes it back before returning. A timeout of 0
                    // returns at once, and Timeout.Infinite waits until a message arrives.
                    if (messages.Count == 0)
                    {
                        if (!Monitor.Wait(syncLock, millisecondsTimeout))
                        {
                            return new TerminalMessage[0];
                        }
                    }

                    // The queue is checked again after waking, and an empty array is returned if
                    // it is still empty.
                    if (messages.Count == 0)
                    {
                        return new TerminalMessage[0];
                    }

                    TerminalMessage[] result = messages.ToArray();
                    // When remove is false the messages stay queued, so the next call returns them
                    // again without waiting.
                    if (remove)
                    {
                        messages.Clear();
                    }
                    return result;
                }
            }

            public IDisposable IncreaseIndentation()
            {
                lock (syncLock)
                {
                    indentation++;
                }
                // Every call has to be matched by exactly one Dispose of the returned handle;
                // disposing it twice lowers the level twice.
                return new AutoCallingIndentationHandle(this);
            }

            public void DecreaseIndentation()
            {
                lock (syncLock)
                {
                    indentation--;
                }
            }

            public void Cancel()
            {
                lock (syncLock)
                {
                    TouchAccessTime();
                    isCanceled = true;
                }
            }
            
            public void ThrowIfCancellationRequested()
            {
                lock (syncLock)
                {
                    TouchAccessTime();
                    if (isCanceled)
                    {
                        throw new ServerCancelledException();
                    }
                }
            }

            public bool IsCancellationRequested
            {
                get
                {
                    lock (syncLock)
                    {
                        return isCanceled;
                    }
                }
            }

            internal void AttachWriterEvents()
            {
                taskHandle = LongRunningTask.Create(this);
            }

            internal void CleanUp()
            {
                UIHelpers.SafeDispose(ref taskHandle);
            }

            public void AddWriteLine(string value)
            {
                // Each level adds four spaces, so at depth 2 the text "done" is sent as eight
                // spaces followed by "done".
                AddMessage(new WriteLineMessage(new String(' ', indentation * 4) + value));
            }

            public void SetDependentProgressCurrent( int? current )
            {
                lock ( syncLock )
                {
                    // A message is queued only when the value changes, so repeated identical
                    // progress updates send nothing; null is a distinct value and is sent once
                    // when progress switches to it. AddMessage takes syncLock again, which Monitor
                    // allows for the thread already holding it.
                    if ( dependentProgressCurrent != current )
                    {
                        AddMessage( new SetDependentProgressCurrentMessage( current ) );
                        dependentProgressCurrent = current;
                    }
                }
            }

            public void SetDependentProgressMessage( string value)
            {
                lock (syncLock)
                {
                    // Same rule for the text: only a changed value is queued and stored.
                    if ( dependentProgressMessage != value )
                    {
                        AddMessage(new SetDependentProgressMessageMessage(value));
                        dependentProgressMessage = value;
                    }
                }
            }
            #endregion
        }

        private sealed class AutoCallingIndentationHandle : IDisposable
        {
            private TerminalInstance ti;

            internal AutoCallingIndentationHandle(TerminalInstance ti)
            {
                this.ti = ti;
            }
            void IDisposable.Dispose()
            {
                // Handles created without a bound terminal hold null and do nothing when disposed.
                if (ti != null)
                {
                    ti.DecreaseIndentation();
                }
            }
        }
        #endregion
    }
}
