/*
 * Base worker that records item and folder progress in a ProgressMonitor while also sending each
 * event as a notification or written line. Subclasses call SetTitle, BeginFolder, SetItemProcessed
 * and SetCurrentFolderError during the run. OnCompleting turns the monitor's counts into
 * statistics written to the primary message list, and OnCompleted passes those statistics and any
 * extra audit entries to WorkerHelper.WorkerCompleted. The class also serves as its own
 * IWorkerReport and IDebugLogProvider, reading result data from the worker's Result.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using RalviRio.Common;
using RalviRio.Common.WorkerFramework;

public abstract class ReportingWorker : ProfileWorker, IWorkerReport, IDebugLogProvider {

    private Profile2 profile;
    private ProgressMonitor progressMonitor;
    /// <summary>
    /// Built in OnCompleting and read in OnCompleted, so it is null until OnCompleting has run.
    /// </summary>
    private Dictionary<CopyResult, int> stat;

    public ReportingWorker(Profile2 profile) {
        this.profile = profile;
        this.progressMonitor = new ProgressMonitor();
    }

    protected override void BeforeStartThread(Thread thread) {
        base.BeforeStartThread(thread);
        // The apartment state must be set here, before the thread starts, because it cannot be
        // changed once the thread is running.
        thread.SetApartmentState(this.profile.GetRequiredApartmentState());
    }

    public ProgressMonitor GetResults() {
        return this.progressMonitor;
    }

    protected void SetTitle(string title) {
        Notify(NotificationType.SetTitle, title);
    }

    protected void BeginFolder(string folder) {
        this.progressMonitor.SetCurrentFolder(folder);
        Notify(NotificationType.SetCurrentFolder, folder);
        WriteLine(RalviRio.Connectors.ConnectorResources.WorkerCurrentFolder(folder));
    }

    protected void SetCurrentFolderError(Exception error) {
        this.progressMonitor.SetCurrentFolderError(error);
    }

    /// <summary>
    /// Every item raises the processed count, but only a status of Archived also raises the
    /// archived count.
    /// </summary>
    protected void SetItemProcessed(string displayText, CopyResult status, Exception error) {
        this.progressMonitor.SetItemProcessed(displayText, status, error);
        Notify(NotificationType.IncrementItemsProcessed);
        if (status == CopyResult.Archived) {
            Notify(NotificationType.IncrementItemsArchived);
        }
    }

    protected void WriteLine(string line) {
        Notify(NotificationType.WriteLine, line);
    }

    protected void WriteLineAndReportStatus(string statusText) {
        this.WriteLine(statusText);
        this.ReportStatus(statusText);
    }

    public override bool HasErrors {
        get {
            // Errors from either the base worker or the monitor's folder and item records make the
            // worker report errors.
            return base.HasErrors || this.progressMonitor.HasErrors;
        }
    }

    protected override void OnCompleting(CompletedEventArgs e) {
        // Make sure we have a primary message list (the connector may not write any messages, but we still need it for summary)
        if (e.Result.PrimaryMessageList == null) {
            e.Result.PrimaryMessageList = new UserMessageList();
        }

        // Kept in a field so that OnCompleted can pass the same dictionary on to
        // WorkerHelper.WorkerCompleted.
        this.stat = this.progressMonitor.CreateStatistics();
        WorkerHelper.WriteStatisticsToUserMessageList(stat, e.Result.PrimaryMessageList);
        base.OnCompleting(e);
    }

    protected override void OnCompleted(CompletedEventArgs e) {
        List<string> additionalAuditKeys = new List<string>();
        List<string> additionalAuditValues = new List<string>();
        this.AddAdditionalAuditLogEntries(ref additionalAuditKeys, ref additionalAuditValues);
        // StartTime and CompleteTime are read with .Value, so both must be set by the time
        // completion runs.
        WorkerHelper.WorkerCompleted(this.profile, this.StartTime.Value, this.CompleteTime.Value, e.Result, stat, new WorkerReport((IWorkerReport)this), additionalAuditKeys, additionalAuditValues);
        base.OnCompleted(e);
    }

    /// <summary>
    /// Adds nothing by default; subclasses may append keys and values, which are passed together to
    /// WorkerHelper.WorkerCompleted.
    /// </summary>
    protected virtual void AddAdditionalAuditLogEntries(ref List<string> additionalAuditKeys, ref List<string> additionalAuditValues) {
    }

    public Profile2 ProfileNoType {
        get {
            return this.profile;
        }
    }

    string IWorkerReport.ProfileName {
        get {
            return this.profile.Name;
        }
    }

    ManagedWorkerResultType IWorkerReport.ResultType {
        get {
            return this.Result.Type;
        }
    }

    string IWorkerReport.ResultMessage {
        get {
            return this.Result.Message;
        }
    }

    /// <summary>
    /// Yields primary messages first, then secondary ones; a null list is skipped.
    /// </summary>
    IEnumerable<ReportMessage> IWorkerReport.GetMessages() {
        if (this.Result.PrimaryMessageList != null) {
            foreach (DashboardMessage2 message in this.Result.PrimaryMessageList) {
                yield return message;
            }
        }
        if (this.Result.SecondaryMessageList != null) {
            foreach (DashboardMessage2 message in this.Result.SecondaryMessageList) {
                yield return message;
            }
        }
    }

    IEnumerable<FolderReference> IWorkerReport.GetFoldersWithErrors() {
        if (this.progressMonitor != null) {
            return this.progressMonitor.GetFoldersWithErrors();
        }
        // Returns an empty array when there is no monitor.
        return new FolderReference[0];
    }

    IEnumerable<IWorkerReport> IWorkerReport.GetChildReports() {
        // This worker has no child reports, so the sequence is always empty.
        yield break;
    }

    bool IDebugLogProvider.DebugLogAvailable {
        get {
            return this.DebugLogOutput is DebugLogFile;
        }
    }

    /// <summary>
    /// Only a file-backed debug log has a path; any other output throws, so check DebugLogAvailable
    /// first.
    /// </summary>
    string IDebugLogProvider.GetDebugLogPath() {
        if (this.DebugLogOutput is DebugLogFile) {
            return ((DebugLogFile)this.DebugLogOutput).PhysicalPath;
        }
        throw new Exception("Debug log is not available.");
    }
}
