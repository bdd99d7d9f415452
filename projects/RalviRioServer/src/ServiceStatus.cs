/*
 * The service's state for a cloud instance's monitor (CloudGetServiceStatus): the administrator
 * messages that describe it (safe mode, stores that failed to open, indexes to rebuild, …).
 */
internal sealed class ServiceStatus
{
	public MessageList2 Messages { get; set; }
}
