using System;
using RalviRio.Common.Types;
/// <summary>
/// A value of the server's session contract (IRalviRioApi) as the client receives it.
/// </summary>
public class SessionInfo
{
    public string UserName { get; set; }

    public DateTime CreatedUtc { get; set; }

    public DateTime LastAccessTimeUtc { get; set; }

    public string MachineName { get; set; }

    public string IPAddress { get; set; }

    public string UserAgent { get; set; }
}
