using System;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
/// <summary>
/// A value of the server's session contract (IRalviRioApi) as the client receives it.
/// </summary>
public class JobResultInfo
{
    public long JobResultID { get; set; }

    public string JobName { get; set; }

    public string JobAction { get; set; }

    public string JobUsername { get; set; }

    public ManagedWorkerResultType Result { get; set; }

    public DateTime StartDateTime { get; set; }

    public DateTime? CompleteDateTime { get; set; }

    public string MachineName { get; set; }
}
