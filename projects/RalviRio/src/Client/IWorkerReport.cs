using System.Collections.Generic;
using RalviRio.Common.WorkerFramework;

/// <summary>
/// What a finished worker reports: its result, messages, the folders that had errors and the reports of the
/// workers it ran.
/// </summary>
public interface IWorkerReport
{
    string ProfileName { get; }

    ManagedWorkerResultType ResultType { get; }

    string ResultMessage { get; }

    IEnumerable<ReportMessage> GetMessages();

    IEnumerable<FolderReference> GetFoldersWithErrors();

    IEnumerable<IWorkerReport> GetChildReports();
}
