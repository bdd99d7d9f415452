using System;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
/// <summary>
/// A value of the server's session contract (IRalviRioApi) as the client receives it.
/// </summary>
public class WorkerResultInfo
{
    public long WorkerResultID { get; set; }

    public char Type { get; set; }

    public string ProfileNameForDisplay { get; set; }

    public string UserName { get; set; }

    public ManagedWorkerResultType Result { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime? CompleteTime { get; set; }

    public string MachineName { get; set; }

    public int ItemsArchived { get; set; }
}
