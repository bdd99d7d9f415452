/*
 * Describes how a worker run ended: a result kind, a display message taken from ResultFormatter,
 * optional exception text, and two message lists. The primary list is built through
 * AddPrimaryError; the secondary list is the one ProfileWorker fills with the run's ambient
 * messages.
 */
using System;
using RalviRio.Common.WorkerFramework;

public sealed class WorkerResult
{
    private ManagedWorkerResultType type;
    private string message;
    private string exceptionDetail;
    private UserMessageList primaryMessageList;
    private UserMessageList secondaryMessageList;

    public WorkerResult(ManagedWorkerResultType type)
    {
        this.type = type;
        message = ResultFormatter.Format(this.type);
    }

    public ManagedWorkerResultType Type
    {
        get { return type; }
    }

    public string Message
    {
        get { return message; }
        set { message = value; }
    }

    public string ExceptionDetail
    {
        get { return exceptionDetail; }
        set { exceptionDetail = value; }
    }

    public UserMessageList PrimaryMessageList
    {
        get { return primaryMessageList; }
        set { primaryMessageList = value; }
    }

    public UserMessageList SecondaryMessageList
    {
        get { return secondaryMessageList; }
        set { secondaryMessageList = value; }
    }

    /// <summary>
    /// Creates the primary list on first use.
    /// </summary>
    public void AddPrimaryError(string text)
    {
        if (primaryMessageList == null)
        {
            primaryMessageList = new UserMessageList();
        }

        primaryMessageList.Error(text, false);
    }

    /// <summary>
    /// Throws an ApplicationException carrying Message for every kind except Succeeded and the
    /// enum's default value.
    /// </summary>
    public void RequireSucceeded()
    {
        if (type != default(ManagedWorkerResultType) && type != ManagedWorkerResultType.Succeeded)
        {
            throw new ApplicationException(message);
        }
    }
}
