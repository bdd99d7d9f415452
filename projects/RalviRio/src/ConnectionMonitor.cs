using System.Threading;

/// <summary>
/// Counts the commands a mailbox connection sends to its server (the mailboxes report each command they send).
/// </summary>
internal sealed class ConnectionMonitor
{
	private long _commandsSent;

	public void CommandsSent(int count)
	{
		Interlocked.Add(ref _commandsSent, count);
	}
}
