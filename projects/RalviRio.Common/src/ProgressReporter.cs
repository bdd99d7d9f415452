/*
 * Terminals for long operations: Create opens one and gives its ID, the caller's thread attaches to
 * it (Attach/Detach) and everything the operation reports on that thread (lines, indented by
 * Indent; progress; status text; the end) is queued there until ReadMessages takes it. CancelAsync
 * marks a terminal cancelled, which SafeToCancel turns into ServerCancelledException on the attached
 * thread; Close drops the terminal. On a thread without a terminal all reports are dropped.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Interfaces;

internal static class ProgressReporter
{
    private sealed class Terminal
    {
        public readonly object SyncObj = new object();
        public readonly List<TerminalMessage> Messages = new List<TerminalMessage>();
        public volatile bool CancellationRequested;
    }

    private sealed class IndentScope : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _indent--;
            }
        }
    }

    private static readonly Dictionary<Guid, Terminal> Terminals = new Dictionary<Guid, Terminal>();

    [ThreadStatic]
    private static Terminal _current;

    [ThreadStatic]
    private static int _indent;

    public static Guid Create()
    {
        Guid terminalID = Guid.NewGuid();
        lock (Terminals)
        {
            Terminals.Add(terminalID, new Terminal());
        }
        return terminalID;
    }

    public static void Close(Guid terminalID)
    {
        lock (Terminals)
        {
            Terminals.Remove(terminalID);
        }
    }

    public static void CancelAsync(Guid terminalID)
    {
        Terminal terminal = Find(terminalID);
        if (terminal != null)
        {
            terminal.CancellationRequested = true;
        }
    }

    /// <summary>
    /// Binds the calling thread to the terminal; an unknown terminal (or Guid.Empty) leaves the thread
    /// without one.
    /// </summary>
    public static void Attach(Guid terminalID)
    {
        _current = Find(terminalID);
        _indent = 0;
    }

    /// <summary>
    /// Unbinds the calling thread; a succeeded operation reports 100 percent first. Messages are
    /// queued as they are written, so flush has nothing left to deliver.
    /// </summary>
    public static void Detach(bool succeeded = false, bool flush = false)
    {
        if (succeeded)
        {
            SetPercentProgress(100);
        }
        _current = null;
        _indent = 0;
    }

    /// <summary>
    /// Takes the terminal's queued messages, waiting up to the given time for the first when there
    /// are none; without clear the messages stay queued.
    /// </summary>
    public static TerminalMessage[] ReadMessages(Guid terminalID, int waitMilliseconds, bool clear)
    {
        Terminal terminal = Find(terminalID);
        if (terminal == null)
        {
            return new TerminalMessage[0];
        }

        lock (terminal.SyncObj)
        {
            if (terminal.Messages.Count == 0 && waitMilliseconds > 0)
            {
                System.Threading.Monitor.Wait(terminal.SyncObj, waitMilliseconds);
            }

            TerminalMessage[] messages = terminal.Messages.ToArray();
            if (clear)
            {
                terminal.Messages.Clear();
            }
            return messages;
        }
    }

    public static bool IsCancellationRequested
    {
        get
        {
            Terminal terminal = _current;
            return terminal != null && terminal.CancellationRequested;
        }
    }

    public static void SafeToCancel()
    {
        if (IsCancellationRequested)
        {
            throw new ServerCancelledException();
        }
    }

    public static void WriteLine(string line)
    {
        Add(new TextTerminalMessage(new string(' ', 2 * _indent) + line));
    }

    public static void SetPercentProgress(int? percent)
    {
        if (percent.HasValue)
        {
            Add(new ProgressTerminalMessage(percent.Value));
        }
    }

    public static void ReportProgress(int percent)
    {
        SetPercentProgress(percent);
    }

    public static void SetStatusText(string statusText)
    {
        Add(new StatusTerminalMessage(statusText));
    }

    public static void WriteFinished()
    {
        Add(new TerminalEndMessage());
    }

    /// <summary>
    /// Indents the lines written on this thread until the result is disposed.
    /// </summary>
    public static IDisposable Indent()
    {
        _indent++;
        return new IndentScope();
    }

    /// <summary>
    /// A callback that writes its lines to the calling thread's terminal from any thread.
    /// </summary>
    public static ProgressCallback2 GetThreadsafeWriteLineCallback()
    {
        Terminal terminal = _current;
        string indent = new string(' ', 2 * _indent);
        return message =>
        {
            if (terminal != null)
            {
                Add(terminal, new TextTerminalMessage(indent + message));
            }
        };
    }

    private static Terminal Find(Guid terminalID)
    {
        lock (Terminals)
        {
            Terminals.TryGetValue(terminalID, out Terminal terminal);
            return terminal;
        }
    }

    private static void Add(TerminalMessage message)
    {
        Terminal terminal = _current;
        if (terminal != null)
        {
            Add(terminal, message);
        }
    }

    private static void Add(Terminal terminal, TerminalMessage message)
    {
        lock (terminal.SyncObj)
        {
            terminal.Messages.Add(message);
            System.Threading.Monitor.PulseAll(terminal.SyncObj);
        }
    }
}
