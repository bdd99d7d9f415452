namespace RalviRio.Vss
{
	public enum VssWriterFailure
	{
		None,
		InconsistentSnapshot,
		NonRetryable,
		OutOfResources,
		Retryable,
		Timeout
	}
}
