/*
 * Holds the fields that the update server's answer is parsed into. FillFromPropertySet reads them
 * from a PropertyBag with "Update-…" keys, and UpdateReport reads them back to build the
 * administrators' mail. Every property except NextRun changes only through that method; NextRun
 * has a public setter, and the method leaves it as it is.
 */
using System;

/// <summary>
/// The outcome of the last online update check (the update server's answer) and when the next check is due.
/// </summary>
internal sealed class UpdateStatus
{
	public DateTime NextRun { get; set; }

	public UpdateAvailability UpdateAvailable { get; private set; }

	public string Version { get; private set; }

	public DateTime? BuildDate { get; private set; }

	public string DownloadUrl { get; private set; }

	public string ChangelogUrl { get; private set; }

	public string UpdateNoticesUrl { get; private set; }

	public string WebsiteUrl { get; private set; }

	public void FillFromPropertySet(PropertyBag settings)
	{
		string available = settings["Update-Available"];
		// "1" maps to Yes and "2" maps to ContractExtensionRequired. Any other value, including
		// null, counts as No.
		UpdateAvailable = available == "1" ? UpdateAvailability.Yes : available == "2" ? UpdateAvailability.ContractExtensionRequired : UpdateAvailability.No;
		Version = settings["Update-Version"];
		string buildDate = settings["Update-BuildDate"];
		BuildDate = buildDate == null ? (DateTime?)null : DateTimeSerializer.Deserialize(buildDate);
		DownloadUrl = settings["Update-Download-Url"];
		ChangelogUrl = settings["Update-Changelog-Url"];
		UpdateNoticesUrl = settings["Update-Notices-Url"];
		WebsiteUrl = settings["Update-Website-Url"];
	}
}
