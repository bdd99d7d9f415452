using System;
using System.Collections.Generic;
using RalviRio.Common.Types;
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

/// <summary>
/// A message of a worker's report: its kind and text.
/// </summary>
public class ReportMessage
{
    public UserMessageType Type { get; set; }

    public string Text { get; set; }
}

/// <summary>
/// An item of a folder that failed: its text and the error.
/// </summary>
public sealed class ItemErrorEntry
{
    public ItemErrorEntry(string displayText, Exception error)
    {
        DisplayText = displayText;
        ErrorMessage = error == null ? null : ExceptionFormatter.Format(error);
        ErrorDetails = error?.ToString();
    }

    public string DisplayText { get; }

    public string ErrorMessage { get; }

    public string ErrorDetails { get; }
}

/// <summary>
/// A folder a worker processed, with the error of the folder itself and the items that failed.
/// </summary>
public sealed class FolderReference
{
    private readonly List<ItemErrorEntry> _itemsWithErrors = new List<ItemErrorEntry>();

    public FolderReference(string displayText)
    {
        DisplayText = displayText;
    }

    public string DisplayText { get; }

    public string ErrorMessage { get; private set; }

    public string ErrorDetails { get; private set; }

    internal bool HasErrors
    {
        get { return ErrorMessage != null || _itemsWithErrors.Count > 0; }
    }

    internal void SetError(Exception error)
    {
        ErrorMessage = ExceptionFormatter.Format(error);
        ErrorDetails = error.ToString();
    }

    internal void AddItemError(string displayText, Exception error)
    {
        _itemsWithErrors.Add(new ItemErrorEntry(displayText, error));
    }

    public IEnumerable<ItemErrorEntry> GetItemsWithErrors()
    {
        return _itemsWithErrors;
    }
}
