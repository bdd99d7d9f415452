using System;

/// <summary>
/// What the administrator's dashboard shows (ISessionHost.DashboardGetInfo, the status report): messages, the
/// server and the service, the archive, compliance settings, users and activity, available updates.
/// </summary>
public sealed class DashboardInfo
{
	public MessageList2 Messages { get; set; }

	public bool ServerInformationAvailable { get; set; }
	public string ServerName { get; set; }
	public string ServerOperatingSystem { get; set; }
	public string ServerProcessor { get; set; }
	public long? ServerTotalPhysicalMemory { get; set; }
	public DashboardDriveInfo[] ServerDrives { get; set; }

	public string ServiceVersion { get; set; }
	public string ServiceBitness { get; set; }
	public DateTime ServiceBuildDate { get; set; }

	public long ArchiveTotalMessageCount { get; set; }
	public bool ArchiveFileGroupInformationAvailable { get; set; }
	public int ArchiveFileGroupCount { get; set; }
	public string ArchiveCurrentFileGroupLocation { get; set; }

	public bool ComplianceGlobalLegalHoldEnabled { get; set; }
	public bool ComplianceAdminPreviewBlocked { get; set; }
	public int ComplianceAuditEventTypesTotal { get; set; }
	public int ComplianceAuditEventTypesEnabled { get; set; }
	public bool ComplianceArchiveAdminAccessEnabled { get; set; }
	public bool CompliancePasswordPolicyEnabled { get; set; }
	public int ComplianceRetentionPoliciesCount { get; set; }
	public int ComplianceRetentionPoliciesEnabledCount { get; set; }
	public int ComplianceRetentionPoliciesAutomaticDeletionCount { get; set; }

	public int ActivityLoggedOnUserCount { get; set; }
	public int UserCount { get; set; }

	public UpdateAvailability UpdateAvailable { get; set; }
	public string UpdateVersion { get; set; }
	public DateTime? UpdateBuildDate { get; set; }
	public string UpdateDownloadUrl { get; set; }
	public string UpdateChangelogUrl { get; set; }
	public string UpdateNoticesUrl { get; set; }
	public string UpdateWebsiteUrl { get; set; }

	public string WebClientCurrentVersion { get; set; }
	public UpdateAvailability WebClientUpdateAvailable { get; set; }
}

/// <summary>
/// A drive of the server on the dashboard: its name, drive letter, free space and size in bytes.
/// </summary>
public sealed class DashboardDriveInfo
{
	public string Name { get; set; }
	public string DriveLetter { get; set; }
	public long TotalFreeSpace { get; set; }
	public long TotalSize { get; set; }
}
