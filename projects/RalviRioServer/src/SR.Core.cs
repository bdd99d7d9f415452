/// <summary>
/// The server's messages for the archive service, its sessions, jobs and workers (the other SR files add the rest).
/// Each text is its key made readable.
/// </summary>
internal static partial class SR
{
	/// <summary>
	/// A fixed literal with no placeholders: every read returns the same text, so callers can show,
	/// log or compare it as it is, without a call to string.Format.
	/// </summary>
	public static string APINoOutputMsg => "API no output msg.";

	/// <summary>
	/// string.Format puts arg0's ToString result into {0} under the current culture, so a date
	/// argument prints in that culture's format. A null arg0 gives "Audit log export created log
	/// for date: ." because String.Format writes null as an empty string.
	/// </summary>
	public static string AuditLogExportCreatedLogForDate(object arg0) => string.Format("Audit log export created log for date: {0}.", arg0);

	public static string AuditLogExportDeleteLogForDate(object arg0) => string.Format("Audit log export delete log for date: {0}.", arg0);

	/// <summary>
	/// The two arguments fill {0} and {1} in that order, with only a space between them. For
	/// example, ("x", "disk full") gives "Audit log export error deleting log for date: x disk
	/// full."
	/// </summary>
	public static string AuditLogExportErrorDeletingLogForDate(object arg0, object arg1) => string.Format("Audit log export error deleting log for date: {0} {1}.", arg0, arg1);

	public static string AuditLogExportNoLogForDate(object arg0) => string.Format("Audit log export no log for date: {0}.", arg0);

	/// <summary>
	/// None of the four Backup texts takes an argument, so a caller that wants to show error
	/// details has to join them to the text itself.
	/// </summary>
	public static string BackupErrors => "Backup errors.";

	public static string BackupFreezingArchive => "Backup freezing archive.";

	public static string BackupNoErrors => "Backup no errors.";

	public static string BackupThawingArchive => "Backup thawing archive.";

	public static string ChangePwdOldIncorrect => "Change pwd old incorrect.";

	/// <summary>
	/// arg0 fills {0} as given. For example, 5 gives "Dashboard lets encrypt certificate about to
	/// expire: 5." The expired text two lines down has no placeholder.
	/// </summary>
	public static string DashboardLetsEncryptCertificateAboutToExpire(object arg0) => string.Format("Dashboard lets encrypt certificate about to expire: {0}.", arg0);

	public static string DashboardLetsEncryptCertificateExpired => "Dashboard lets encrypt certificate expired.";

	public static string DashboardManualCertificateAboutToExpire(object arg0) => string.Format("Dashboard manual certificate about to expire: {0}.", arg0);

	public static string DashboardManualCertificateExpired => "Dashboard manual certificate expired.";

	public static string DashboardMessageCredentialCertificateHasExpired => "Dashboard message credential certificate has expired.";

	/// <summary>
	/// Like its neighbour above, this takes one value for {0}. The "has expired" text above has no
	/// placeholder, so only this one can carry a value.
	/// </summary>
	public static string DashboardMessageCredentialCertificateIsExpiring(object arg0) => string.Format("Dashboard message credential certificate is expiring: {0}.", arg0);

	public static string DashboardMsgArchivingProfilesCancelled => "Dashboard msg archiving profiles cancelled.";

	public static string DashboardMsgArchivingProfilesCompletedWithWarnings => "Dashboard msg archiving profiles completed with warnings.";

	public static string DashboardMsgArchivingProfilesFailed => "Dashboard msg archiving profiles failed.";

	public static string DashboardMsgAutoCreateStoreSettingsInvalid => "Dashboard msg auto create store settings invalid.";

	public static string DashboardMsgBackupNotDetectedWarning => "Dashboard msg backup not detected warning.";

	public static string DashboardMsgConvertableMicrosoft365Profile => "Dashboard msg convertable microsoft365 profile.";

	public static string DashboardMsgDeprecatedMicrosoft365Profile => "Dashboard msg deprecated microsoft365 profile.";

	public static string DashboardMsgDeprecatedProxyProfile => "Dashboard msg deprecated proxy profile.";

	public static string DashboardMsgDirectoryServiceInsecureConnection => "Dashboard msg directory service insecure connection.";

	public static string DashboardMsgExportProfilesCancelled => "Dashboard msg export profiles cancelled.";

	public static string DashboardMsgExportProfilesCompletedWithWarnings => "Dashboard msg export profiles completed with warnings.";

	public static string DashboardMsgExportProfilesFailed => "Dashboard msg export profiles failed.";

	public static string DashboardMsgFileGroupExternalDeprecated => "Dashboard msg file group external deprecated.";

	/// <summary>
	/// The formatted form takes arg0, while the Singular property two lines down has no
	/// placeholder. The caller chooses which of the two to use.
	/// </summary>
	public static string DashboardMsgFileGroupOpenFailed(object arg0) => string.Format("Dashboard msg file group open failed: {0}.", arg0);

	public static string DashboardMsgFileGroupOpenFailedSingular => "Dashboard msg file group open failed singular.";

	/// <summary>
	/// This pairs with its Singular property the same way as the open-failed pair: arg0 fills {0},
	/// for example "x" gives "Dashboard msg file group upgrade needed: x."
	/// </summary>
	public static string DashboardMsgFileGroupUpgradeNeeded(object arg0) => string.Format("Dashboard msg file group upgrade needed: {0}.", arg0);

	public static string DashboardMsgFileGroupUpgradeNeededSingular => "Dashboard msg file group upgrade needed singular.";

	public static string DashboardMsgFileGroupWriteProtected(object arg0) => string.Format("Dashboard msg file group write protected: {0}.", arg0);

	public static string DashboardMsgFileGroupWriteProtectedSingular => "Dashboard msg file group write protected singular.";

	public static string DashboardMsgJobCancelled => "Dashboard msg job cancelled.";

	public static string DashboardMsgJobCompletedWithWarnings => "Dashboard msg job completed with warnings.";

	public static string DashboardMsgJobFailed => "Dashboard msg job failed.";

	public static string DashboardMsgNotAllFileGroupsReady => "Dashboard msg not all file groups ready.";

	/// <summary>
	/// The text keeps OIDCMFA as one word, just as in the key. A log search for separate words will
	/// not find it.
	/// </summary>
	public static string DashboardMsgOIDCMFAIncompatibility => "Dashboard msg OIDCMFA incompatibility.";

	public static string DashboardMsgProfilesInsecureOutboundConnection => "Dashboard msg profiles insecure outbound connection.";

	public static string DashboardMsgRetentionPoliciesCloudCommon => "Dashboard msg retention policies cloud common.";

	public static string DashboardMsgRetentionPoliciesIndexNeedsRebuild => "Dashboard msg retention policies index needs rebuild.";

	/// <summary>
	/// arg0 fills the only placeholder. For example, "q" gives "Dashboard msg retention policies
	/// invalid search criteria: q."
	/// </summary>
	public static string DashboardMsgRetentionPoliciesInvalidSearchCriteria(object arg0) => string.Format("Dashboard msg retention policies invalid search criteria: {0}.", arg0);

	public static string DashboardMsgRetentionPoliciesLegalHold => "Dashboard msg retention policies legal hold.";

	public static string DashboardMsgRetentionPoliciesNoJob => "Dashboard msg retention policies no job.";

	public static string DashboardMsgRetentionPoliciesStoresDisabled => "Dashboard msg retention policies stores disabled.";

	public static string DashboardMsgRetentionPoliciesStoresError => "Dashboard msg retention policies stores error.";

	public static string DashboardMsgRetentionPoliciesStoresNeedsUpgrade => "Dashboard msg retention policies stores needs upgrade.";

	public static string DashboardMsgRetentionPoliciesStoresWriteProtected => "Dashboard msg retention policies stores write protected.";

	public static string DashboardMsgSafeModeActive => "Dashboard msg safe mode active.";

	public static string DashboardMsgSearchIndexAttachmentFilterMissing => "Dashboard msg search index attachment filter missing.";

	/// <summary>
	/// This is one of three rebuild texts. Only this one takes an argument; the Singular and
	/// Unspecific properties below are fixed.
	/// </summary>
	public static string DashboardMsgSearchIndexRebuildNeeded(object arg0) => string.Format("Dashboard msg search index rebuild needed: {0}.", arg0);

	public static string DashboardMsgSearchIndexRebuildNeededSingular => "Dashboard msg search index rebuild needed singular.";

	public static string DashboardMsgSearchIndexRebuildNeededUnspecific => "Dashboard msg search index rebuild needed unspecific.";

	public static string DashboardMsgSmtpSettingsIncomplete => "Dashboard msg smtp settings incomplete.";

	public static string DashboardMsgSmtpSettingsInsecureConnection => "Dashboard msg smtp settings insecure connection.";

	public static string DashboardMsgSmtpSettingsRecipientEmailInvalid => "Dashboard msg smtp settings recipient email invalid.";

	public static string DashboardMsgSmtpSettingsSenderEmailInvalid => "Dashboard msg smtp settings sender email invalid.";

	/// <summary>
	/// "contract expired" and "will expire" below each take one value for {0}. Their only
	/// difference is the fixed wording in front of it.
	/// </summary>
	public static string DashboardMsgSupportContractExpired(object arg0) => string.Format("Dashboard msg support contract expired: {0}.", arg0);

	public static string DashboardMsgSupportContractWillExpire(object arg0) => string.Format("Dashboard msg support contract will expire: {0}.", arg0);

	/// <summary>
	/// The text keeps "msh" from the key, so a log search for "Dashboard msg" misses this text and
	/// the one below it.
	/// </summary>
	public static string DashboardMshAutoCreateStoreDeprecatedSettings => "Dashboard msh auto create store deprecated settings.";

	public static string DashboardMshAutoCreateStoreFailed => "Dashboard msh auto create store failed.";

	public static string DashboardStartupScriptWarning => "Dashboard startup script warning.";

	public static string DeleteErrorCommon => "Delete error common.";

	public static string DeleteErrorGlobalLegalHoldEnabled => "Delete error global legal hold enabled.";

	public static string DeleteErrorRetentionPolicySet => "Delete error retention policy set.";

	public static string FolderMoveDestInvalid => "Folder move dest invalid.";

	public static string JobSchedulerManualStartAlreadyRunning => "Job scheduler manual start already running.";

	public static string JobSchedulerRunningJobCantBeDeleted => "Job scheduler running job cant be deleted.";

	public static string LoginErrorSafeModeActive => "Login error safe mode active.";

	public static string MessageMoveDestNotWritable => "Message move dest not writable.";

	/// <summary>
	/// The text splits the key into "Open ID connect". arg0 fills {0}, for example "e" gives "Open
	/// ID connect discovery error: e."
	/// </summary>
	public static string OpenIDConnectDiscoveryError(object arg0) => string.Format("Open ID connect discovery error: {0}.", arg0);

	public static string StatusReportErrorInvalidEmailAddresses => "Status report error invalid email addresses.";

	public static string StatusReportErrorInvalidTimespan => "Status report error invalid timespan.";

	public static string StatusReportErrorNoRecipientsProvided => "Status report error no recipients provided.";

	public static string StatusReportErrorSmtpSettingsIncomplete => "Status report error smtp settings incomplete.";

	public static string StoreRenewMasterKeyMasterFileRenewed => "Store renew master key master file renewed.";

	public static string StoreRenewMasterKeyStart => "Store renew master key start.";

	public static string UserDeleteAdminsMustNotDeleteThemselves => "User delete admins must not delete themselves.";

	public static string UserUpdateAdminsMustNotRevokeTheirOwnAdminprivilege => "User update admins must not revoke their own adminprivilege.";

	/// <summary>
	/// Two values, separated by a space. For example, ("a", 3) gives "Windows event log suppressed
	/// message: a 3."
	/// </summary>
	public static string WindowsEventLogSuppressedMessage(object arg0, object arg1) => string.Format("Windows event log suppressed message: {0} {1}.", arg0, arg1);

	public static string ArchiveCurrentFileGroupDesc => "Archive current file group desc.";

	public static string ArchiveCurrentFileGroupNone => "Archive current file group none.";

	public static string ArchiveFileGroupCountDesc => "Archive file group count desc.";

	public static string ArchiveNewlyArchived => "Archive newly archived.";

	/// <summary>
	/// ArchiveTotalSize formats arg0 into its text, while ArchiveTotalSizeDesc below is fixed. A
	/// caller needs the method to show a value.
	/// </summary>
	public static string ArchiveTotalSize(object arg0) => string.Format("Archive total size: {0}.", arg0);

	public static string ArchiveTotalSizeDesc => "Archive total size desc.";

	public static string ComplianceAdminPreviewEnabledDesc => "Compliance admin preview enabled desc.";

	public static string ComplianceArchiveAdminAccessEnabledDesc => "Compliance archive admin access enabled desc.";

	/// <summary>
	/// Unlike the other formatted texts, this is a property that returns its template with {0} and
	/// {1} still in it. The caller must run string.Format(SR.ComplianceAuditing, 3, 5) to get
	/// "Compliance auditing: 3 of 5."; reading the property as it is shows the braces.
	/// </summary>
	public static string ComplianceAuditing => "Compliance auditing: {0} of {1}.";

	public static string ComplianceAuditingDesc => "Compliance auditing desc.";

	public static string ComplianceLegalHoldDesc => "Compliance legal hold desc.";

	public static string ComplianceRetentionPoliciesDesc => "Compliance retention policies desc.";

	/// <summary>
	/// Three arguments, separated by spaces, fill {0}, {1} and {2} in order. For example, (1, 2, 3)
	/// gives "Compliance retention policies statistics: 1 2 3."
	/// </summary>
	public static string ComplianceRetentionPoliciesStatistics(object arg0, object arg1, object arg2) => string.Format("Compliance retention policies statistics: {0} {1} {2}.", arg0, arg1, arg2);

	/// <summary>
	/// Disabled and Enabled each end with a period. Text added after them follows that period, not
	/// a bare word.
	/// </summary>
	public static string Disabled => "Disabled.";

	public static string Enabled => "Enabled.";

	public static string GeneralUpdateAvailableContractExtensionRequired => "General update available contract extension required.";

	public static string GeneralUpdateAvailableDesc => "General update available desc.";

	public static string GeneralWebClientUpdateAvailableDesc => "General web client update available desc.";

	public static string InstanceNameDesc => "Instance name desc.";

	public static string InstanceURLAliasDesc => "Instance URL alias desc.";

	public static string LicenseArchivesDesc => "License archives desc.";

	/// <summary>
	/// arg0 fills {0}. For example, 7 gives "License archives used: 7." The Desc property above has
	/// no placeholder.
	/// </summary>
	public static string LicenseArchivesUsed(object arg0) => string.Format("License archives used: {0}.", arg0);

	public static string LicenseInvalidOrExpired => "License invalid or expired.";

	public static string LicenseInvalidOrExpiredDesc => "License invalid or expired desc.";

	public static string LicenseLicenseExpiryDate => "License license expiry date.";

	public static string LicenseLicenseExpiryDateDesc => "License license expiry date desc.";

	public static string LicenseLicensedToDesc => "License licensed to desc.";

	public static string LicenseLicensedToTrial => "License licensed to trial.";

	public static string LicenseSupportExpiryDateDesc => "License support expiry date desc.";

	public static string LicenseSupportExpiryDateFuture => "License support expiry date future.";

	public static string LicenseSupportExpiryDatePast => "License support expiry date past.";

	public static string LicenseUsersDesc => "License users desc.";

	public static string LicenseUsersUnused => "License users unused.";

	public static string LicenseUsersUsed => "License users used.";

	public static string NodeAdminToolsFolder => "Node admin tools folder.";

	public static string NodeJobResults => "Node job results.";

	public static string NodeManagementShellFolder => "Node management shell folder.";

	public static string ServerNameDesc => "Server name desc.";

	public static string ServerOperatingSystemDesc => "Server operating system desc.";

	public static string ServerServiceVersion => "Server service version.";

	public static string ServerServiceVersionDesc => "Server service version desc.";

	public static string StatusReportActionPrefix => "Status report action prefix.";

	public static string StatusReportCaption => "Status report caption.";

	public static string StatusReportCaptionCloud => "Status report caption cloud.";

	public static string StatusReportItemCaptionArchive => "Status report item caption archive.";

	public static string StatusReportItemCaptionArchivingStatistics => "Status report item caption archiving statistics.";

	public static string StatusReportItemCaptionCompliance => "Status report item caption compliance.";

	public static string StatusReportItemCaptionExportStatistics => "Status report item caption export statistics.";

	public static string StatusReportItemCaptionInstance => "Status report item caption instance.";

	public static string StatusReportItemCaptionJobs => "Status report item caption jobs.";

	public static string StatusReportItemCaptionLicense => "Status report item caption license.";

	public static string StatusReportItemCaptionMessages => "Status report item caption messages.";

	public static string StatusReportItemCaptionServer => "Status report item caption server.";

	public static string StatusReportJobsNoticeHeader => "Status report jobs notice header.";

	/// <summary>
	/// This is the only formatted status report text. arg0 fills {0}, for example "x" gives "Status
	/// report jobs notice message: x."
	/// </summary>
	public static string StatusReportJobsNoticeMessage(object arg0) => string.Format("Status report jobs notice message: {0}.", arg0);

	public static string StatusReportResultCancelled => "Status report result cancelled.";

	public static string StatusReportResultFailed => "Status report result failed.";

	public static string StatusReportResultSucceeded => "Status report result succeeded.";

	public static string StatusReportResultWarning => "Status report result warning.";

	public static string StatusReportTableFailed => "Status report table failed.";

	public static string StatusReportTableLastExecution => "Status report table last execution.";

	public static string StatusReportTableLastResult => "Status report table last result.";

	public static string StatusReportTableName => "Status report table name.";

	public static string StatusReportTableSuccessful => "Status report table successful.";

	public static string StatusReportTableWarning => "Status report table warning.";

	/// <summary>
	/// A fixed literal like the other status report and server labels above. It takes no argument,
	/// so a version number has to be added by the caller.
	/// </summary>
	public static string WebClientVersion => "Web client version.";
}
