/*
 * Runs worker jobs and terminal-backed operations from a console, turning their events and
 * messages into plain text lines. RunWorker hooks the four worker events, polls until the worker
 * is no longer busy, and unhooks them again in finally. The handlers print progress and status
 * only when these change, and set Program.ExitCode on failure. RunWithTerminal opens a terminal
 * and runs the delegate on its own thread while relaying the terminal's messages. When the run
 * finishes it rethrows any captured error on the caller's thread.
 */
using System;
using System.ComponentModel;
using RalviRio.Client.Cmd;
using RalviRio.Common.WorkerFramework;

internal sealed class ConsoleSession : IConsole {

    bool interactive;
    bool verbose;
    ProfileWorker currentWorker;

    string _lastStatusText;
    int _lastProgress = -1;

    public ConsoleSession(bool interactive) {
        this.interactive = interactive;
    }

    public bool Interactive {
        get { return this.interactive; }
    }

    public bool Verbose {
        get { return this.verbose; }
        set { this.verbose = value; }
    }

    public void Clear() {
        Console.Clear();
    }

    public void WriteLine(string line) {
        Console.WriteLine(line);
    }

    public void WriteLine(string line, params object[] args) {
        Console.WriteLine(string.Format(line, args));
    }

    public void RequireReady() {
    }

    /// <summary>
    /// Polling every 250 ms instead of blocking lets a single keypress in interactive mode request
    /// cancellation; the key is consumed without echo. The loop still waits until IsBusy turns
    /// false. Removing the handlers in finally keeps a worker that is run again from printing
    /// through this session twice.
    /// </summary>
    public void RunWorker(ProfileWorker worker, long? profileID) {
        this.currentWorker = worker;
        worker.Completed += this.worker_Completed;
        worker.Notification += this.worker_Notification;
        worker.ProgressChanged += this.worker_ProgressChanged;
        worker.StatusTextChanged += this.worker_StatusTextChanged;
        try {
            worker.Start();
            while (worker.IsBusy) {
                if (this.interactive && Console.KeyAvailable) {
                    Console.ReadKey(true);
                    worker.CancelAsync();
                }
                System.Threading.Thread.Sleep(250);
            }
        } finally {
            worker.Completed -= this.worker_Completed;
            worker.Notification -= this.worker_Notification;
            worker.ProgressChanged -= this.worker_ProgressChanged;
            worker.StatusTextChanged -= this.worker_StatusTextChanged;
            this.currentWorker = null;
        }
    }

    void worker_Completed(object sender, CompletedEventArgs e) {
        ProfileWorker worker = (ProfileWorker)sender;
        // Any result type other than Succeeded sets the exit code to 1, and nothing here sets it
        // back to 0.
        if (e.Result.Type != ManagedWorkerResultType.Succeeded) {
            Program.ExitCode = 1;
        }
        // Workers implementing IWorkerReport print the full summary text; for all others the
        // result goes through RequireSucceeded instead.
        if (worker is IWorkerReport) {
            // write summary report
            Console.Write(TextReport.GetResultText((IWorkerReport)worker));
        } else {
            e.Result.RequireSucceeded();
        }
    }

    void worker_Notification(object sender, NotificationEventArgs e) {
        switch (e.Type) {
            case NotificationType.SetTitle:
                Console.WriteLine("Title: " + e.DetailStr);
                break;
            case NotificationType.SetCurrentFolder:
                Console.WriteLine("Folder: " + e.DetailStr);
                break;
        }
    }

    void worker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
        // The field starts at -1, so the first value is printed even when it is 0, and repeats are
        // dropped after that. It keeps its value across RunWorker calls. A value of 7 prints as
        // "Progress:   7%".
        if (this._lastProgress == e.ProgressPercentage) {
            return;
        }
        Console.WriteLine("Progress: " + e.ProgressPercentage.ToString().PadLeft(3, ' ') + "%");
        this._lastProgress = e.ProgressPercentage;
    }

    void worker_StatusTextChanged(object sender, StatusTextEventArgs e) {
        // Uses the same change filter as progress; because the field starts null, an initial null
        // status text is not printed.
        if (this._lastStatusText == e.StatusText) {
            return;
        }
        Console.WriteLine("Status: " + e.StatusText);
        this._lastStatusText = e.StatusText;
    }

    /// <summary>
    /// The delegate runs on a separate thread while this thread reads terminal messages. An
    /// exception from the delegate is stored with its stack trace preserved and rethrown here. The
    /// terminal is closed in finally either way.
    /// </summary>
    public object RunWithTerminal(TerminalRunDelegate method) {
        var terminalId = ClientContext.Current.Intf.TerminalCreate();
        try {
            object result = null;
            Exception error = null;
            var worker = ThreadFactory.CreateSafeThread(() => {
                try {
                    result = method(terminalId);
                } catch (Exception ex) {
                    ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
                    error = ex;
                }
            });
            worker.Start();

            var terminated = false;
            // A dead thread only sets terminated, so one more read pass still prints messages
            // written just before it ended. A TerminalCompletionMessage instead joins the thread
            // and leaves at once.
            while (!terminated) {
                if (!worker.IsAlive) {
                    terminated = true;
                }
                var sawTerminatedMessage = false;
                try {
                    var messages = ClientContext.Current.Intf.TerminalReadMessages(terminalId, 1000, true);
                    if (messages != null) {
                        foreach (var message in messages) {
                            if (message is TerminalCompletionMessage) {
                                sawTerminatedMessage = true;
                            } else {
                                var messageStr = message.ToString();
                                if (messageStr != null) {
                                    this.WriteLine(messageStr);
                                }
                            }
                        }
                    }
                } catch (Exception ex) {
                    // A failing read prints the exception text and waits one second before
                    // retrying, so a lasting failure repeats once per second until the thread
                    // ends.
                    this.WriteLine(ex.Message);
                    System.Threading.Thread.Sleep(1000);
                }
                if (sawTerminatedMessage) {
                    // Wait for completion of the main thread before continuing.
                    worker.Join();
                    break;
                }
            }
            if (error != null) {
                throw error;
            }
            return result;
        } finally {
            ClientContext.Current.Intf.TerminalClose(terminalId);
        }
    }

}
