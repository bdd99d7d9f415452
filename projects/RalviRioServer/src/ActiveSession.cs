/*
 * One logged-on session as the session list shows it (SessionRegistry.CreateActiveSessionList,
 * ActiveSessionList): who, from where and with which client, when it began and when it was last used.
 */
using System;

internal sealed class ActiveSession
{
	public string UserName { get; set; }

	public string IPAddress { get; set; }

	public string UserAgent { get; set; }

	public string MachineName { get; set; }

	public DateTime CreatedUtc { get; set; }

	public DateTime LastAccessTimeUtc { get; set; }
}
