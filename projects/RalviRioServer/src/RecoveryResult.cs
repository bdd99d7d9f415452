using System;

/// <summary>How a recovery run (RecoveryProcessor) ended: without error, or stopped by one.</summary>
internal enum RecoveryResult
{
	None,
	Error,
}

/// <summary>Event data carrying one result value (RecoveryProcessor.Finished).</summary>
internal sealed class ResultEventArgs<T> : EventArgs
{
	public T Value { get; set; }
}
