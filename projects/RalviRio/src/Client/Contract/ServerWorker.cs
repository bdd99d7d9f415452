using RalviRio.Common.Types;
/// <summary>
/// A value of the server's session contract (IRalviRioApi) as the client receives it.
/// </summary>
public class ServerWorker
{
    public string UserName { get; set; }

    public string MachineName { get; set; }

    public CompletionState StatusType { get; set; }

    public string Title { get; set; }

    public string StatusText { get; set; }

    public int ProgressPercentage { get; set; }
}
