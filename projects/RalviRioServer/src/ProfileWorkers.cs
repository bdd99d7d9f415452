/// <summary>
/// The worker an import profile runs (ImportProfileBase.CreateImportWorker).
/// </summary>
internal abstract class ImportWorker : ProfileWorker
{
	protected ImportWorker(ImportProfileBase importProfile)
	{
		ImportProfile = importProfile;
	}

	protected ImportProfileBase ImportProfile { get; }
}

/// <summary>
/// The worker an export profile runs (ExportProfileBase.CreateExportWorker).
/// </summary>
internal abstract class ExportWorker : ProfileWorker
{
	protected ExportWorker(ExportProfileBase exportProfile)
	{
		ExportProfile = exportProfile;
	}

	protected ExportProfileBase ExportProfile { get; }
}

internal static class ProfileHostExtensions
{
	/// <summary>
	/// The profile object for a stored profile record (ArchiveComplianceService's dashboard, ServerWorker).
	/// </summary>
	public static ProfileRunner ReadProfile(this ProfileHost2 host, Profile2 info)
	{
		return ProfileRunner.FromProfileInfo(host, info);
	}
}
