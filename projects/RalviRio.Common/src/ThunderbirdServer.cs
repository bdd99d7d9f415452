using System;
using Newtonsoft.Json;
using RalviRio.Common.Types.AutoConfig;

/// <summary>
/// One incoming server of a Thunderbird autoconfig file (config-v1.1.xml: incomingServer with hostname, port,
/// socketType and a username pattern such as %EMAILADDRESS%). The autoconfig keeps the best of them: IMAP before
/// POP3, then the more secure connection.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class ThunderbirdServer : IComparable<ThunderbirdServer>
{
	[JsonConstructor]
	public ThunderbirdServer(ThunderbirdServerType serverType, string hostName, int port, ThunderbirdSocketType socketType, string userNamePattern)
	{
		ServerType = serverType;
		HostName = hostName;
		Port = port;
		SocketType = socketType;
		UserNamePattern = userNamePattern;
	}

	[JsonProperty("serverType")]
	public ThunderbirdServerType ServerType { get; }

	[JsonProperty("hostName")]
	public string HostName { get; }

	[JsonProperty("port")]
	public int Port { get; }

	[JsonProperty("socketType")]
	public ThunderbirdSocketType SocketType { get; }

	[JsonProperty("userNamePattern")]
	public string UserNamePattern { get; }

	public MailHostType GetMailHostType()
	{
		switch (ServerType)
		{
			case ThunderbirdServerType.Imap:
				return SocketType == ThunderbirdSocketType.Ssl ? MailHostType.ImapSsl : SocketType == ThunderbirdSocketType.StartTls ? MailHostType.ImapTls : MailHostType.Imap;
			case ThunderbirdServerType.Pop3:
				return SocketType == ThunderbirdSocketType.Ssl ? MailHostType.Pop3Ssl : SocketType == ThunderbirdSocketType.StartTls ? MailHostType.Pop3Tls : MailHostType.Pop3;
			default:
				throw new InvalidOperationException("unknown ServerType: " + ServerType);
		}
	}

	/// <summary>
	/// Less than zero when this server is the better choice.
	/// </summary>
	public int CompareTo(ThunderbirdServer other)
	{
		if (other == null)
		{
			return -1;
		}
		if (ServerType != other.ServerType)
		{
			return ServerType == ThunderbirdServerType.Imap ? -1 : 1;
		}
		return other.SocketType.CompareTo(SocketType);
	}
}
