/// <summary>
/// Holds archive options as plain strings, with no parsing or validation; whoever reads them must
/// interpret each value.
/// </summary>
public sealed class ArchiveSettings
{
	public string Mailbox { get; set; }

	public string Folders { get; set; }

	public string Users { get; set; }

	public string TargetFolder { get; set; }

	public string DeleteCondition { get; set; }

	public string ArchiveMailbox { get; set; }

	public string Protocol { get; set; }
}
