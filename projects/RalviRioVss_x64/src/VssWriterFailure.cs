/*
 * Outcome codes a handler sets on Failure; Success is zero, and so it is the default.
 */
namespace RalviRio.Vss
{
	public enum VssWriterFailure
	{
		Success,
		InconsistentSnapshot,
		NonRetryable,
		OutOfResources,
		Retryable,
		Timeout
	}
}
