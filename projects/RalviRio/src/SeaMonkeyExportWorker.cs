/// <summary>
/// Export worker that opens the SeaMonkey store named by the profile's SeaMonkeyProfile value as a
/// MozillaMailbox for the base export logic.
/// </summary>
internal sealed class SeaMonkeyExportWorker : MailboxExportWorkerBase
{
	private SeaMonkeyExportProfile seaMonkeyExportProfile;

	public SeaMonkeyExportWorker(SeaMonkeyExportProfile seaMonkeyExportProfile) : base(seaMonkeyExportProfile)
	{
		this.seaMonkeyExportProfile = seaMonkeyExportProfile;
	}

	protected override IMessageStore OpenMailbox()
	{
		return new MozillaMailbox(MailClientType.SeaMonkey, this.seaMonkeyExportProfile.SeaMonkeyProfile);
	}
}
