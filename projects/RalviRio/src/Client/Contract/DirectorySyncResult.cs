using RalviRio.Common.Types;
/// <summary>
/// A value of the server's session contract (IRalviRioApi) as the client receives it.
/// </summary>
public class DirectorySyncResult
{
    public string UserName { get; set; }

    public string FullName { get; set; }

    public string DistinguishedName { get; set; }

    public string[] SmtpAddresses { get; set; }

    public ChangeKind State { get; set; }
}
