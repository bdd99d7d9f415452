/*
 * Writes the licence and server block of a plain-text notification, padding every label to the
 * longest label plus two spaces so that all values line up in one column. The support and licence
 * expiry lines appear only when their warning level is not Disabled.
 */
using System.Linq;
using System.Text;


namespace RalviRio.Common.NotificationsMails.Shared
{
	public sealed class PlainTextLicenseInfo : BasicLicenseInfo<LicenseInfoModel>
	{
		protected override void FormatValue(StringBuilder output)
		{
			// Picks the longest of the seven labels, where ties go to the later label because of
			// <=. Example: a longest label of 18 characters gives a width of 20, so "OS" is
			// followed by 18 spaces.
			int labelLength = new string[]
			{
				Messages.LicensedTo,
				Messages.SupportExpiryDate,
				Messages.LicenseExpiryDate,
				Messages.Users,
				Messages.ServerName,
				Messages.OS,
				Messages.Version
			}.Aggregate(string.Empty, (longest, label) => longest.Length <= label.Length ? label : longest).Length + 2;
			output.AppendLine(Messages.License + ':');
			output.AppendLine(Messages.LicensedTo.PadRight(labelLength) + Model.LicensedTo);
			if (Model.SupportExpiryState != ExpiryWarningLevel.Disabled)
			{
				output.AppendLine(Messages.SupportExpiryDate.PadRight(labelLength) + Model.SupportExpiryDateText);
			}
			if (Model.LicenseExpiryState != ExpiryWarningLevel.Disabled)
			{
				output.AppendLine(Messages.LicenseExpiryDate.PadRight(labelLength) + Model.LicenseExpiryDateText);
			}
			output.AppendLine(Messages.Users.PadRight(labelLength) + Model.NamedUsersText);
			output.AppendLine();
			output.AppendLine(Messages.Server + ':');
			output.AppendLine(Messages.ServerName.PadRight(labelLength) + Model.ServerName);
			output.AppendLine(Messages.OS.PadRight(labelLength) + Model.ServerOperatingSystem);
			output.AppendLine(Messages.Version.PadRight(labelLength) + Model.VersionText);
			output.AppendLine();
		}
	}
}
