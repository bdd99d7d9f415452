/*
 * Opens the Thunderbird store named by the export profile's ThunderbirdProfile value as a
 * MozillaMailbox, which the base export worker then uses.
 */
using RalviRio.Common.Types;

internal sealed class ThunderbirdExportWorker : MailboxExportWorkerBase
{
	private ThunderbirdExportProfile thunderbirdExportProfile;

	public ThunderbirdExportWorker(ThunderbirdExportProfile thunderbirdExportProfile) : base(thunderbirdExportProfile)
	{
		this.thunderbirdExportProfile = thunderbirdExportProfile;
	}

	protected override IMessageStore OpenMailbox()
	{
		return new MozillaMailbox(MailClientType.Thunderbird, this.thunderbirdExportProfile.ThunderbirdProfile);
	}
}
