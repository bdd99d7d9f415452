/// <summary>
/// Lets code deep inside DoWork report progress or status, or check for cancellation, without
/// holding a worker reference, by forwarding each call to the thread-static ProfileWorker.Current.
/// Every call silently does nothing when the calling thread isn't running a worker's DoWork, and
/// CancellationPending then reads false, so these helpers can also be called outside a worker.
/// SafeToCancel still throws ServerCancelledException when the current worker has a pending cancel.
/// </summary>
internal static class ProgressReporter
{
    public static void SafeToCancel()
    {
        ProfileWorker worker = ProfileWorker.Current;
        if (worker != null)
        {
            worker.SafeToCancel();
        }
    }

    public static bool CancellationPending
    {
        get
        {
            ProfileWorker worker = ProfileWorker.Current;
            return worker != null && worker.CancellationPending;
        }
    }

    public static void ReportProgress(int percentProgress)
    {
        ProfileWorker worker = ProfileWorker.Current;
        if (worker != null)
        {
            worker.ReportProgress(percentProgress);
        }
    }

    public static void ReportProgress(int completed, int total)
    {
        ProfileWorker worker = ProfileWorker.Current;
        if (worker != null)
        {
            worker.ReportProgress(completed, total);
        }
    }

    public static void ReportProgress(int completed, int total, object userState)
    {
        ProfileWorker worker = ProfileWorker.Current;
        if (worker != null)
        {
            worker.ReportProgress(completed, total, userState);
        }
    }

    public static void ReportProgress(int percentProgress, object userState)
    {
        ProfileWorker worker = ProfileWorker.Current;
        if (worker != null)
        {
            worker.ReportProgress(percentProgress, userState);
        }
    }

    public static void ReportStatus(string statusText)
    {
        ProfileWorker worker = ProfileWorker.Current;
        if (worker != null)
        {
            worker.ReportStatus(statusText);
        }
    }
}
