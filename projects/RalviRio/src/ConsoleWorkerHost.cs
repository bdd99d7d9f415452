/*
 * Runs workers and terminal methods from a console and prints their events as plain text lines.
 * RunWorker hooks the private event handlers and starts the worker. It then polls every 250 ms
 * until the worker is no longer busy, and in interactive mode a keypress cancels the worker. A
 * finally block unhooks the handlers and clears currentWorker. When a worker completes, a
 * non-succeeded result sets Program.ExitCode to 1, and report workers print their result text.
 * RunWithTerminal opens a terminal and runs the method on its own thread while this thread prints
 * terminal messages. It closes the terminal afterwards, whether the method returned or threw.
 */
#region Using
using System;
using RalviRio.Client.Cmd;
#endregion

sealed class ConsoleWorkerHost : WorkerHostBase
{
  #region Fields
  private bool _interactive;
  private bool _verbose;
  private ManagedWorker currentWorker;
  /// <summary>
  /// Starts null, so the first non-null status text is printed; a null status text matches it and
  /// is skipped.
  /// </summary>
  private string _lastStatusText;
  /// <summary>
  /// Starts at -1 so that a first report of 0% differs from it and is printed. Neither this field
  /// nor _lastStatusText is reset between workers.
  /// </summary>
  private int _lastProgress = -1;
  #endregion

  #region Constructor
  public ConsoleWorkerHost(bool interactive)
  {
    _interactive = interactive;
  }
  #endregion

  #region Properties
  public bool Interactive
  {
    get { return _interactive; }
  }

  public bool Verbose
  {
    get
    {
      return _verbose;
    }
    set
    {
      _verbose = value;
    }
  }
  #endregion

  #region Methods

  /*
  ============================================================================
  */
  public void Clear()
  {
    System.Console.Clear();
  }

  /*
  ============================================================================
  */
  public void WriteLine(string line)
  {
    System.Console.WriteLine(line);
  }

  /*
  ============================================================================
  */
  public void WriteLine(string line, params object[] args)
  {
    System.Console.WriteLine(String.Format(line, args));
  }

  /*
  ============================================================================
  */
  public void RequireReady()
  {
  }

  /*
  ============================================================================
  */
  public void RunWorker(ManagedWorker worker, long? profileID)
  {
    // The handlers are attached before Start so that events raised as soon as the worker starts
    // reach them.
    currentWorker = worker;
    worker.Completed += new EventHandler<WorkerCompletedArgs>(worker_Completed);
    worker.Notification += new EventHandler<WorkerNotificationArgs>(worker_Notification);
    worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
    worker.StatusTextChanged += new EventHandler<WorkerStatusTextArgs>(worker_StatusTextChanged);
    try
    {
      worker.Start();
      while (worker.IsBusy)
      {
        if (_interactive)
        {
          if (System.Console.KeyAvailable)
          {
            // Passing true reads the key without echoing it. Because the key is consumed, the same
            // keypress is not seen again on the next poll.
            System.Console.ReadKey(true);
            worker.CancelAsync();
          }
        }
        // The 250 ms pause limits how quickly a keypress cancels the worker and how quickly the
        // loop notices that the worker has finished.
        System.Threading.Thread.Sleep(250);
      }
    }
    finally
    {
      // Detaching with new delegate instances works because delegate equality compares the target
      // and the method.
      worker.Completed -= new EventHandler<WorkerCompletedArgs>(worker_Completed);
      worker.Notification -= new EventHandler<WorkerNotificationArgs>(worker_Notification);
      worker.ProgressChanged -= new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
      worker.StatusTextChanged -= new EventHandler<WorkerStatusTextArgs>(worker_StatusTextChanged);
      currentWorker = null;
    }
  }

  /*
  ============================================================================
  */
  private void worker_Completed(object sender, WorkerCompletedArgs e)
  {
    var worker = (ManagedWorker)sender;
    // Any result type other than Succeeded sets the exit code to 1; nothing here sets it back to
    // 0.
    if (e.Result.Type != RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Succeeded)
    {
      Program.ExitCode = 1;
    }

    {
      // Report workers print their text and return, so they never reach the RequireSucceeded call
      // below.
      var reportWorker = worker as ReportWorker;
      if (reportWorker != null)
      {
        System.Console.Write(TextReport.GetResultText(reportWorker));
        return;
      }
    }

    e.Result.RequireSucceeded();

  }

  /*
  ============================================================================
  */
  private void worker_Notification(object sender, WorkerNotificationArgs e)
  {
    // Only title and current-folder notifications are printed; every other type falls through
    // silently.
    switch (e.Type)
    {
      case WorkerNotificationType.SetTitle:
        System.Console.WriteLine("Title: " + e.DetailStr);
        break;
      case WorkerNotificationType.SetCurrentFolder:
        System.Console.WriteLine("Folder: " + e.DetailStr);
        break;
    }
  }

  /*
  ============================================================================
  */
  private void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
  {
    // Repeated percentages are dropped. For example, the sequence 42, 42, 43 prints 42 and then
    // 43.
    if (_lastProgress == e.ProgressPercentage)
    {
      return;
    }
    // PadLeft(3) right-aligns the number, so 5 prints as "  5%" and 100 prints as "100%".
    System.Console.WriteLine("Progress: " + e.ProgressPercentage.ToString().PadLeft(3, ' ') + "%");
    _lastProgress = e.ProgressPercentage;
  }

  /*
  ============================================================================
  */
  private void worker_StatusTextChanged(object sender, WorkerStatusTextArgs e)
  {
    if (_lastStatusText == e.StatusText)
    {
      return;
    }
    System.Console.WriteLine("Status: " + e.StatusText);
    _lastStatusText = e.StatusText;
  }

  /*
  ============================================================================
  */
  public object RunWithTerminal(ITerminalMethod method)
  {
    // The terminal is created before the try block, so if creation throws there is nothing to
    // close.
    Guid terminalID = ClientContext.Current.Intf.TerminalCreate();

    try
    {
      object intfResult = null;
      Exception intfException = null;
      var thread = ThreadHelper.CreateSafeThread(() =>
      {
        try
        {
          intfResult = method.Invoke(terminalID);
        }
        catch (Exception exception)
        {
          // The exception is caught on the method thread and stored, so that the caller's thread
          // can rethrow it later.
          ExceptionHelper.PreserveStackTraceBeforeRethrow(exception);
          intfException = exception;
        }
      });
      thread.Start();

      bool continueReadingMessages = true;
      while (continueReadingMessages)
      {
        // Liveness is checked before reading. After the thread ends, one more read pass still runs
        // to drain the remaining messages, and then the loop stops.
        if (!thread.IsAlive)
        {
          continueReadingMessages = false;
        }
        bool continueMessageLoop = false;
        try
        {
          TerminalMessage[] terminalMessages = ClientContext.Current.Intf.TerminalReadMessages(terminalID, 1000, true);
          if (terminalMessages != null)
          {
            foreach (TerminalMessage terminalMessage in terminalMessages)
            {
              if (terminalMessage is TerminalEndMessage)
              {
                // The rest of the batch is still printed. The loop only ends after the batch, once
                // Join guarantees that intfResult and intfException are final.
                continueMessageLoop = true;
              }
              else
              {
                string caption = terminalMessage.ToString();
                if (caption != null)
                {
                  WriteLine(caption);
                }
              }
            }
          }
        }
        catch (Exception exception)
        {
          // A read failure is printed and retried after a one-second pause; it does not end the
          // loop.
          WriteLine(exception.Message);
          System.Threading.Thread.Sleep(1000);
        }
        if (continueMessageLoop)
        {
          thread.Join();
          break;
        }
      }

      if (intfException != null)
      {
        // An exception from the method thread is rethrown on the caller's thread, and the finally
        // block still closes the terminal.
        throw intfException;
      }

      return intfResult;
    }
    finally
    {
      ClientContext.Current.Intf.TerminalClose(terminalID);
    }

  }

  #endregion
}
