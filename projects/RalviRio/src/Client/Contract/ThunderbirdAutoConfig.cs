using System;
using RalviRio.Common.Types;
using RalviRio.Common.Types.AutoConfig;

/// <summary>
/// A value of the server's session contract (IRalviRioApi) as the client receives it: one incoming server of a Thunderbird
/// autoconfig file (type, host, port, connection security, user name pattern). Of several, the one that compares lowest is
/// taken: IMAP before POP3, then SSL before STARTTLS before plain.
/// </summary>
public class ThunderbirdAutoConfig : IComparable<ThunderbirdAutoConfig>
{
    public ThunderbirdAutoConfig()
    {
    }

    public ThunderbirdAutoConfig(ThunderbirdServerType serverType, string hostName, int port, ConnectionSecurity security, string userNamePattern)
    {
        ServerType = serverType;
        HostName = hostName;
        Port = port;
        Security = security;
        UserNamePattern = userNamePattern;
    }

    public ThunderbirdServerType ServerType { get; set; }

    public string HostName { get; set; }

    public int Port { get; set; }

    public ConnectionSecurity Security { get; set; }

    public string UserNamePattern { get; set; }

    internal MailHostType GetMailHostType()
    {
        bool imap = ServerType == ThunderbirdServerType.Imap;
        switch (Security)
        {
            case ConnectionSecurity.Ssl:
                return imap ? MailHostType.ImapSsl : MailHostType.Pop3Ssl;
            case ConnectionSecurity.StartTls:
                return imap ? MailHostType.ImapTls : MailHostType.Pop3Tls;
            default:
                return imap ? MailHostType.Imap : MailHostType.Pop3;
        }
    }

    public int CompareTo(ThunderbirdAutoConfig other)
    {
        if (other == null)
        {
            return -1;
        }
        if (ServerType != other.ServerType)
        {
            return ServerType == ThunderbirdServerType.Imap ? -1 : 1;
        }
        return ((int)other.Security).CompareTo((int)Security);
    }
}
