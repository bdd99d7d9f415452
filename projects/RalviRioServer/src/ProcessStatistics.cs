/*
 * The service process's running totals (CloudGetProcessLiveStatistics): which process, when
 * (UTC milliseconds since 1970-01-01), processor time, I/O bytes, private memory, remote procedure
 * calls and messages checked and archived. The client calls it CloudProcessStatistics.
 */
internal sealed class ProcessStatistics
{
	public string ProcessUniqueID { get; set; }

	public long Timestamp { get; set; }

	public long TotalProcessorMilliseconds { get; set; }

	public long TotalIOReadBytes { get; set; }

	public long TotalIOWriteBytes { get; set; }

	public long TotalIOOtherBytes { get; set; }

	public long CurrentPrivateMemoryBytes { get; set; }

	public long TotalRemoteProcedureCalls { get; set; }

	public long TotalMessagesArchived { get; set; }

	public long TotalMessagesChecked { get; set; }
}
