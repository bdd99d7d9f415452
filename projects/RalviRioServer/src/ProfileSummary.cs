/// <summary>
/// What a profile's overview shows: the mailbox, folders and users it reads, where it archives to and what it
/// deletes afterwards.
/// </summary>
internal sealed class ProfileSummary
{
    public string Mailbox { get; set; }

    public string Folders { get; set; }

    public string Users { get; set; }

    public string TargetFolder { get; set; }

    public string DeleteCondition { get; set; }

    public string ArchiveMailbox { get; set; }

    public string Protocol { get; set; }
}
