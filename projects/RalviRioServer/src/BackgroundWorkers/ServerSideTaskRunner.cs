/*
 * Runs a job on its own thread and turns how it ended into a WorkerResult. A subclass supplies
 * DoWork. StartAsync creates and starts the thread, and RunLocal sets up the logging context, the
 * thread-static Current and WorkerContext.Current, runs DoWork, picks a result kind and raises
 * Completing and then Completed. Progress, status and notification events are raised on the job
 * thread or passed through SyncContext or SynchronizingObject. Cancellation is a volatile flag
 * that the job polls, either directly or through WorkerAccess, which forwards to Current and does
 * nothing on threads that are not running a job.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Threading;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Xml.XPath;
using Exceptions;
using Logging;
using RalviRio;
using PathUtils;
using WorkerInfrastructure;

namespace BackgroundWorkers
    {
    // base for jobs executed on their own background thread
    public abstract class BackgroundWorkerBase : IWorkerComponent, IDisposable
        {
        /// <summary>
        /// Thread-static, so each thread sees only the worker it is running; it is set and cleared
        /// only inside RunLocal on the job thread, and every other thread reads null.
        /// </summary>
        [ThreadStatic]
        public static BackgroundWorkerBase Current = null;

        // progress monitor
        DateTime _StartTime;

        /// <summary>
        /// Volatile because CancelAsync and StartAsync write these flags on the caller's thread
        /// while the job thread and other callers read them.
        /// </summary>
        volatile bool _Cancelled = false;
        volatile bool _Running = false;

        Thread _Thread;

        // .NET async job mechanism

        public event EventHandler<CompletedEventArgs> Completing;
        public event EventHandler<CompletedEventArgs> Completed;
        public event ProgressChangedEventHandler ProgressChanged;
        public event EventHandler<StatusTextEventArgs> StatusTextChanged;

        // Binding-compatible with BackgroundWorker

        public ISynchronizeInvoke SynchronizingObject { get; set; }

        public SynchronizationContext SyncContext { get; set; }

        public TextLogger Logger { get; set; }

        public WorkerContext ExecutionContext { get; set; }

        /// <summary>
        /// Reads WorkerContext.Current, which RunLocal sets before DoWork and clears before raising
        /// the completion events, so the answer depends on that context still being in place.
        /// </summary>
        public virtual bool HasErrors
            {
            get { return WorkerContext.Current != null && WorkerContext.Current.HasErrors; }
            }

        /// <summary>
        ///     Signals cancellation of this task (non-blocking).
        ///     Cancellation is cooperative.
        /// </summary>
        public virtual void CancelAsync()
            {
            // Only sets the flag; the job stops when it next calls ThrowIfCancellationPending or
            // checks IsCancellationPending, and progress and status reports are dropped from then
            // on.
            _Cancelled = true;
            }

        /// <summary>
        ///     Starts asynchronous execution of the task.
        /// </summary>
        public void StartAsync()
            {
            // A second call while the job runs is ignored, so calling Run on a running worker just
            // joins the existing thread.
            if (_Running)
                return;

            _StartTime = DateTime.UtcNow;
            // Clears a cancellation left from a previous run so the worker can be started again
            // after it finished or was cancelled.
            _Cancelled = false;

            _Thread = ThreadFactory.CreateThread(new ThreadStart(RunLocal));
            _Thread.Name = _Name;
            BeforeStartThread(_Thread);
            // Set before Start so IsRunning is already true when StartAsync returns, and an
            // immediate Run or WaitForCompletion does not see a finished state before the thread
            // begins.
            _Running = true;
            _Thread.Start();
            }

        /// <summary>
        /// Hook for subclasses to configure the already named thread before it starts; the base
        /// does nothing.
        /// </summary>
        protected virtual void BeforeStartThread(Thread thread)
            {
            }

        /// <summary>
        ///     Executes the task synchonously.
        /// </summary>
        /// <returns></returns>
        public WorkerResult Run()
            {
            StartAsync();
            // Blocks until RunLocal has stored the result; completion handlers posted through
            // SyncContext may still run after this returns.
            _Thread.Join();
            return _Result;
            }

        /// <summary>
        ///     Waits for this task to terminate (when already having called StartAsync)
        /// </summary>
        /// <param name="millisecondsTimeout">Maximum time to wait for the thread to complete.</param>
        /// <param name="force">If true, will abort the thread if not completed after millisecondsTimeout
        ///     is passed.</param>
        /// <returns>Returns true if this task has terminated; false if the timeout expires.</returns>
        public bool WaitForCompletion(int millisecondsTimeout, bool force)
            {
            if (!_Running)
                return true;

            // Requests cancellation first, so waiting also asks a cooperative job to stop.
            this.CancelAsync();
            bool success = _Thread.Join(millisecondsTimeout);
            if (!success)
                {
                if (force)
                    {
                    Trace.WriteLine("taskrunner: force aborting thread execution after timeout");
                    // Raises ThreadAbortException on the job thread, which RunLocal maps to a
                    // ThreadAbort result; _Running is cleared here directly instead of by the
                    // thread.
                    _Thread.Abort();
                    this._Running = false;
                    // Reports true although the thread was only told to abort and was not joined.
                    return true;
                    }
                }
            return success;
            }

        public void Dispose()
            {
            // Disposing asks the job to cancel, waits up to 2500 ms for it to end, then aborts it.
            WaitForCompletion(2500, true);
            }

        void RunLocal()
            {
            // EnterContext and ExitContext bracket the whole body in try/finally, so the logger
            // context is released even if a completion handler throws.
            Log.EnterContext(Logger);

            try
                {
                Log.Debug("Job execution thread created");
                // Cleared so a result left from a previous run does not suppress the default
                // results below; DoWork may set its own through the protected Result setter.
                _Result = null;

                try
                    {
                    // Raises an initial 0%, which is dropped if cancellation was already
                    // requested.
                    ReportProgress(0);

                    Current = this; // exposed to the job so it knows that it's running as job

                    try
                        {
                        // Uses the caller's ExecutionContext when one is given, otherwise a fresh
                        // context, which HasErrors later inspects.
                        WorkerContext.Current = ExecutionContext ?? new WorkerContext();
                        using (ThreadScope.Enter(this))
                            {
                            DoWork();
                            }
                        }
                    finally
                        {
                        // Cleared in finally so WorkerAccess calls stop reaching this worker even
                        // when DoWork throws.
                        Current = null;
                        }

                    Log.Debug("Job completed successfully");

                    if (_Result == null) // the job itself may set _Result explicitly; respect that
                        {
                        // For example, if DoWork returns normally but the context has errors, the
                        // result is CompletedWithErrors rather than Succeeded.
                        if (HasErrors)
                            _Result = new WorkerResult(WorkerResultKind.CompletedWithErrors);
                        else
                            _Result = new WorkerResult(WorkerResultKind.Succeeded);
                        }
                    }
                catch (ThreadAbortException)
                    {
                    Log.Info("Job aborted");
                    if (_Result == null)
                        {
                        _Result = new WorkerResult(WorkerResultKind.ThreadAbort);
                        }
                    }
                catch (CancelledException)
                    {
                    // CancelledException comes from ThrowIfCancellationPending after CancelAsync,
                    // so a cooperative stop ends as Cancelled rather than Failed.
                    Log.Info("Job cancelled successfully");
                    if (_Result == null)
                        {
                        _Result = new WorkerResult(WorkerResultKind.Cancelled);
                        }
                    }
                catch (DisconnectedException)
                    {
                    Log.Info("Job cancelled due to server-side disconnect");
                    if (_Result == null)
                        {
                        _Result = new WorkerResult(WorkerResultKind.Disconnected);
                        }
                    }
                catch (Exception ex)
                    {
                    // Any other exception becomes Failed, with the classified text as the value
                    // and the full exception text kept separately; the specific catches above must
                    // stay ahead of this general one.
                    Log.Error("Job failed with exception", ex);
                    if (_Result == null)
                        {
                        _Result = new WorkerResult(WorkerResultKind.Failed);
                        _Result.SetValue(ExceptionClassifier.GetErrorText(ex));
                        _Result.UnformattedFailureDetails = ex.ToString();
                        }
                    }

                // The context travels with the result and the slot is cleared, so completion
                // handlers see HasErrors as false and should read Result.Context instead.
                _Result.Context = WorkerContext.Current;
                WorkerContext.Current = null;
                // Completing is raised before Completed, and IsRunning stays true until both have
                // been raised or posted.
                OnCompleting(new CompletedEventArgs(_Result));
                OnCompleted(new CompletedEventArgs(_Result));
                _Running = false;
                }
            finally
                {
                Log.ExitContext();
                }
            }

        protected void ReportNotification(NotificationKind type, params object[] detail)
            {
            // The two increment kinds are not logged, but every kind is forwarded to the
            // Notification handlers with the detail array unchanged.
            if (type != NotificationKind.IncrementItemsArchived && type != NotificationKind.IncrementItemsProcessed)
                Log.Debug("TaskNotification: {0} {1}", type, detail.Length > 0 ? detail[0] : null);
            OnNotification(new NotificationEventArgs(type, detail));
            }

        public event EventHandler<NotificationEventArgs> Notification;

        protected virtual void OnNotification(NotificationEventArgs e)
            {
            var handler = Notification;
            if (handler == null)
                {
                return;
                }

            // With neither SyncContext nor SynchronizingObject set, handlers run synchronously on
            // the job thread.
            if (SyncContext == null && SynchronizingObject == null)
                {
                handler(this, e);
                }
            else
                {
                InvokeOnContext(() => handler(this, e));
                }
            }

        // progress status (from the task itself).
        int _Progress = 0;
        string _Status = null;

        WorkerResult _Result;

        public void ReportProgress(int percentage)
            {
            ReportProgress(percentage, null);
            }

        public void ReportProgress(int value, int maximum)
            {
            ReportProgress(value, maximum, null);
            }

        public void ReportProgress(int value, int maximum, object detail)
            {
            int percentage;

            // Converts value out of maximum to a whole percentage by integer division, clamped to
            // 0..100: 3 of 8 gives 300 / 8 = 37, and 12 of 10 gives 120, clamped to 100. A maximum
            // of 0 yields 0 instead of dividing by zero.
            if (maximum == 0)
                {
                percentage = 0;
                }
            else
                {
                percentage = Math.Min(Math.Max(value * 100 / maximum, 0), 100);
                }

            ReportProgress(percentage, detail);
            }

        public void ReportProgress(int percentage, object detail)
            {
            // Once cancellation is requested, progress is neither stored nor raised, so
            // ProgressPercentage keeps its last value.
            if (_Cancelled)
                {
                return;
                }

            _Progress = percentage;
            OnProgressChanged(new ProgressChangedEventArgs(percentage, detail));
            }

        public void ReportStatusText(string text)
            {
            // Status text is suppressed after cancellation in the same way, so StatusText keeps
            // its last value.
            if (_Cancelled)
                {
                return;
                }

            _Status = text;
            OnStatusTextChanged(new StatusTextEventArgs(text));
            }

        public DateTime StartTime
            {
            get { return _StartTime; }
            }

        public int ProgressPercentage
            {
            get { return _Progress; }
            }

        public string StatusText
            {
            get { return _Status; }
            }

        public WorkerResult Result
            {
            get { return _Result; }
            protected set { _Result = value; }
            }

        protected abstract void DoWork();

        // task cooperation methods

        public bool IsCancellationPending
            {
            get { return _Cancelled; }
            }

        public bool IsRunning
            {
            get { return _Running; }
            }

        public void ThrowIfCancellationPending()
            {
            if (_Cancelled)
                {
                // The exception unwinds DoWork into RunLocal, which turns it into a Cancelled
                // result.
                throw new CancelledException();
                }
            }

        protected void OnCleanup()
            {
            }

        protected virtual void OnCompleting(CompletedEventArgs e)
            {
            if (Completing == null)
                {
                return;
                }

            if (SyncContext == null && SynchronizingObject == null)
                {
                Completing(this, e);
                }
            else
                {
                InvokeOnContext(() => Completing(this, e));
                }
            }

        protected virtual void OnCompleted(CompletedEventArgs e)
            {
            if (Completed == null)
                {
                return;
                }

            if (SyncContext == null && SynchronizingObject == null)
                {
                Completed(this, e);
                }
            else
                {
                InvokeOnContext(() => Completed(this, e));
                }
            }

        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
            {
            if (ProgressChanged == null)
                {
                return;
                }

            if (SyncContext == null && SynchronizingObject == null)
                {
                ProgressChanged(this, e);
                }
            else
                {
                InvokeOnContext(() => ProgressChanged(this, e));
                }
            }

        protected virtual void OnStatusTextChanged(StatusTextEventArgs e)
            {
            if (StatusTextChanged == null)
                {
                return;
                }

            if (SyncContext == null && SynchronizingObject == null)
                {
                StatusTextChanged(this, e);
                }
            else
                {
                InvokeOnContext(() => StatusTextChanged(this, e));
                }
            }

        protected void InvokeOnContext(DispatchAction method)
            {
            // SyncContext wins when both are set. Post queues the handler and returns at once,
            // while SynchronizingObject.Invoke blocks the job thread until the handler has run;
            // when no invoke is required the handler is called directly.
            if (SyncContext != null)
                {
                SyncContext.Post(state => method(), null);
                }
            else if (SynchronizingObject != null && SynchronizingObject.InvokeRequired)
                {
                SynchronizingObject.Invoke(method, null);
                }
            else
                {
                method();
                }
            }

        string _Name = "";

        protected string ThreadName
            {
            // To preven changing noname tasks name permanently
            get
                {
                return _Name;
                }
            set
                {
                // The name changes only before a thread exists or while it is still empty, and it
                // is copied to the thread only if the thread started with an empty name, so a
                // started worker keeps the name it started with.
                if ((_Thread == null) || (_Name == ""))
                    {
                    _Name = value;
                    }
                if (_Thread != null)
                    {
                    if (_Thread.Name == "")
                        {
                        _Thread.Name = _Name;
                        }
                    }
                }
            }

        protected delegate void DispatchAction();
        }

    // Static wrapper for BackgroundWorkerBase.Current that is conditional to there being a Current.
    public static class WorkerAccess
        {
        /// <summary>
        /// Job code can call these from anywhere; on a thread that is not running a worker they do
        /// nothing, and IsCancellationPending reads false.
        /// </summary>
        public static void ThrowIfCancellationPending()
            {
            BackgroundWorkerBase t = BackgroundWorkerBase.Current;
            if (t != null)
                {
                t.ThrowIfCancellationPending();
                }
            }

        public static bool IsCancellationPending
            {
            get
                {
                BackgroundWorkerBase t = BackgroundWorkerBase.Current;
                return ((t != null) && (t.IsCancellationPending));
                }
            }

        public static void ReportProgress(int percentage)
            {
            BackgroundWorkerBase t = BackgroundWorkerBase.Current;
            if (t != null)
                {
                t.ReportProgress(percentage);
                }
            }

        public static void ReportProgress(int value, int maximum)
            {
            BackgroundWorkerBase t = BackgroundWorkerBase.Current;
            if (t != null)
                {
                t.ReportProgress(value, maximum);
                }
            }

        public static void ReportProgress(int value, int maximum, object detail)
            {
            BackgroundWorkerBase t = BackgroundWorkerBase.Current;
            if (t != null)
                {
                t.ReportProgress(value, maximum, detail);
                }
            }

        public static void ReportProgress(int percentage, object detail)
            {
            BackgroundWorkerBase t = BackgroundWorkerBase.Current;
            if (t != null)
                {
                t.ReportProgress(percentage, detail);
                }
            }

        public static void ReportStatusText(string text)
            {
            BackgroundWorkerBase t = BackgroundWorkerBase.Current;
            if (t != null)
                {
                t.ReportStatusText(text);
                }
            }
        }

    /// <summary>
    ///     Result of a completed task.
    /// </summary>
    public class CompletedEventArgs : EventArgs
        {
        WorkerResult _Result;

        public CompletedEventArgs(WorkerResult result)
            {
            _Result = result;
            }

        public WorkerResult Result
            {
            get { return _Result; }
            }
        }

    /// <summary>
    ///     Task notification event arguments.
    /// </summary>
    public class NotificationEventArgs : EventArgs
        {
        NotificationKind _Kind;
        object[] _Detail;

        public NotificationEventArgs(NotificationKind type, object[] detail)
            {
            _Kind = type;
            _Detail = detail;
            }

        public NotificationKind Kind
            {
            get { return _Kind; }
            }

        public object[] Detail
            {
            get { return _Detail; }
            }

        public string Message
            {
            // Expects the first detail item to be a string; an empty Detail or a non-string first
            // item throws.
            get { return (string)_Detail[0]; }
            }
        }
    }
