/*
 * Builds the dashboard snapshot for an archive admin: counts, server and service details,
 * compliance settings, update status and a list of user messages (errors, warnings, information)
 * that carry tags for the UI to link from. One store handle is opened for the whole collection,
 * and every store read goes through handle.Instance inside that using block. The product type
 * gates each section, so some checks run only on Home, some are skipped on ServiceProviderEdition,
 * and some run everywhere. After the handle is disposed, the collected messages are sorted with
 * InternalCompareUserMessages so the order does not depend on the order the checks ran in.
 */
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using RalviRio.ServiceFoundation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed partial class DashboardReporter : IDisposable, IDashboardInfoProvider<DashboardContext>, ILicensedComponent
{
	/// <summary>
	/// The predicate must hold for the caller before anything is read. Later casts assume the
	/// context is an AdminSession and throw InvalidCastException otherwise.
	/// </summary>
	DashboardInfo IDashboardInfoProvider<DashboardContext>.DashboardGetInfo(DashboardContext context, DateTime sevenDaysAgoDateUtc)
	{
		context.Require(p => p.IsArchiveAdmin);

		var response = new DashboardInfo();

		var operatingSystemInfo = SystemInfoProvider.Instance;

		// The handle is disposed when this block ends. The final sort runs after that and touches
		// only the response.
		using (var handle = GetStoreHandle("DashboardGetInfo"))
		{
			response.Messages = new UserMessageList();
			// Server adds the online-help tag to the safe-mode warning, and ServiceProviderEdition
			// adds the warning without a tag. No other product type gets this warning.
			if (_safeMode)
			{
				switch (_host.ProductType)
				{
					case ProductType.Server:
						response.Messages
							.Warning(SR.DashboardMsgSafeModeActive)
							.Tag = "OnlineHelpSafeMode";
						break;
					case ProductType.ServiceProviderEdition:
						response.Messages
							.Warning(SR.DashboardMsgSafeModeActive);
						break;
				}
			}

			// These lists are read once and reused by several checks below. Jobs are materialized
			// because they are enumerated twice, once by the retention-job check and once by the
			// job result loop.
			var fileGroups = handle.Instance.FileGroupList(false);
			var indexes = handle.Instance.IndexList();
			var jobs = handle.Instance.GetJobs().ToList();

			// This must run before _complianceConfigCache is read.
			ComplianceConfigCacheNeeded();

			var policies = _complianceConfigCache.RetentionPolicies;
			response.ComplianceRetentionPoliciesCount = policies.Count;
			response.ComplianceRetentionPoliciesEnabledCount = policies.Count(r => r.Enabled);
			// Only enabled policies with Delete set count here, so this is never larger than the
			// enabled count.
			response.ComplianceRetentionPoliciesAutomaticDeletionCount = policies.Count(r => r.Enabled && r.Delete);

			// The result is a flags value, so several RetentionPolicyError bits can be set at
			// once.
			var retentionPolicyErrors = GetRetentionPolicyErrors(policies, fileGroups, indexes, false);

			// The message names the first policy whose search criteria exist and are invalid. A
			// null SearchCriteria makes the expression fall through to false, so such policies are
			// skipped, and the name is null if none matches.
			if (EnumFlags.IsSet(retentionPolicyErrors, RetentionPolicyError.InvalidSearchCriteria) && !((AdminSession)context).IsCloudArchiveAdmin)
			{
				response.Messages
					.Warning(SR.DashboardMsgRetentionPoliciesInvalidSearchCriteria(policies.FirstOrDefault(x => !x.SearchCriteria?.IsValid() ?? false)?.Name))
					.Tag = "DashboardComplianceIssue";
			}

			// Retention checks apply only when at least one policy is enabled and at least one
			// file group exists.
			if (response.ComplianceRetentionPoliciesEnabledCount > 0 && fileGroups.Count > 0)
			{
				// This is skipped only for a cloud archive admin on ServiceProviderEdition.
				if (_host.ProductType != ProductType.ServiceProviderEdition || !((AdminSession)context).IsCloudArchiveAdmin)
				{
					// The warning fires when deletion policies exist but no job with action
					// ProcessRetentionPolicies has an enabled schedule.
					if (response.ComplianceRetentionPoliciesAutomaticDeletionCount > 0 && !jobs.Any(j => j.Action == "ProcessRetentionPolicies" && j.JobSchedule.Enabled))
					{
						response.Messages.Warning(SR.DashboardMsgRetentionPoliciesNoJob).Tag = "DashboardJobIssue";
					}
				}

				if (_complianceConfigCache.GlobalLegalHoldEnabled)
				{
					response.Messages.Information(SR.DashboardMsgRetentionPoliciesLegalHold).Tag = "DashboardComplianceIssue";
				}
				if (_host.ProductType == ProductType.ServiceProviderEdition && !((AdminSession)context).IsCloudArchiveAdmin)
				{
					// The switch matches the whole flags value, not single bits. Only exactly None
					// or exactly InvalidSearchCriteria pass quietly. InvalidSearchCriteria
					// combined with ArchiveStoreDisabled matches neither case, so it gets the
					// generic warning.
					switch (retentionPolicyErrors)
					{
						case RetentionPolicyError.None:
						case RetentionPolicyError.InvalidSearchCriteria:
							break;
						default:
							response.Messages.Warning(SR.DashboardMsgRetentionPoliciesCloudCommon);
							break;
					}
				}
				else
				{
					// Each flag adds its own warning, so several can appear together.
					if (EnumFlags.IsSet(retentionPolicyErrors, RetentionPolicyError.ArchiveStoreDisabled))
					{
						response.Messages.Warning(SR.DashboardMsgRetentionPoliciesStoresDisabled).Tag = "DashboardFileGroupIssue";
					}
					if (EnumFlags.IsSet(retentionPolicyErrors, RetentionPolicyError.ArchiveStoreError))
					{
						response.Messages.Warning(SR.DashboardMsgRetentionPoliciesStoresError).Tag = "DashboardFileGroupIssue";
					}
					if (EnumFlags.IsSet(retentionPolicyErrors, RetentionPolicyError.ArchiveStoreNeedsUpgrade))
					{
						response.Messages.Warning(SR.DashboardMsgRetentionPoliciesStoresNeedsUpgrade).Tag = "DashboardFileGroupIssue";
					}
					if (EnumFlags.IsSet(retentionPolicyErrors, RetentionPolicyError.ArchiveStoreWriteProtected))
					{
						response.Messages.Warning(SR.DashboardMsgRetentionPoliciesStoresWriteProtected).Tag = "DashboardFileGroupIssue";
					}
					if (EnumFlags.IsSet(retentionPolicyErrors, RetentionPolicyError.IndexNeedsRebuild))
					{
						response.Messages.Warning(SR.DashboardMsgRetentionPoliciesIndexNeedsRebuild).Tag = "DashboardMsgSearchIndexRebuildNeeded";
					}
				}
			}

			// ServiceProviderEdition hides host details.
			response.ServerInformationAvailable = _host.ProductType != ProductType.ServiceProviderEdition;
			if (response.ServerInformationAvailable)
			{
				response.ServerName = Environment.MachineName;
				response.ServerOperatingSystem = $"{operatingSystemInfo.OperatingSystem} {(MSEnv.Is64BitOperatingSystem ? "(64-bit)" : "(32-bit)")}";
				response.ServerProcessor = operatingSystemInfo.Processor;
				response.ServerTotalPhysicalMemory = operatingSystemInfo.TotalPhysicalMemory;

				var diskInformation = new List<DriveInfoEntry>();
				// Any exception while listing drives is swallowed. Drives added before the failure
				// stay in the list.
				try
				{
					long lpFreeBytesAvailable;
					long lpTotalNumberOfBytes;
					long lpTotalNumberOfFreeBytes;
					foreach (var drive in Directory.GetLogicalDrives())
					{
						var type = (DriveType)NativeMethods.GetDriveType(drive);
						// Only removable and fixed drives whose free-space query succeeds are
						// listed. TotalFreeSpace takes the total free bytes, not the bytes
						// available to the caller.
						if ((type == DriveType.Removable || type == DriveType.Fixed) && NativeMethods.GetDiskFreeSpaceEx(drive, out lpFreeBytesAvailable, out lpTotalNumberOfBytes, out lpTotalNumberOfFreeBytes))
						{
							DriveInfoEntry diskInfo = new DriveInfoEntry();
							diskInfo.Name = string.Format("Disk ({0})", drive);
							diskInfo.DriveLetter = drive;
							diskInfo.TotalFreeSpace = lpTotalNumberOfFreeBytes;
							diskInfo.TotalSize = lpTotalNumberOfBytes;

							diskInformation.Add(diskInfo);
						}
					}
				}
				catch
				{
				}
				// ServerDrives stays unset when no drive qualified.
				if (diskInformation.Count > 0)
				{
					response.ServerDrives = diskInformation.ToArray();
				}

				if (_host.ProductType == ProductType.Home)
				{
					var startupScript = Path.Combine(MSEnv.AppDir, MSConstants.RalvirioStartupScript);
					if (File.Exists(startupScript))
					{
						var lines = File.ReadAllLines(startupScript);
						// Each line is trimmed of spaces and '@' at both ends and then lowercased,
						// so "  @NET USE Z:" becomes "net use z:" and matches. Tab-led lines are
						// not trimmed.
						if (lines.Any(x => x.Trim(' ', '@').ToLowerInvariant().StartsWith("net use ")))
						{
							response.Messages.Warning(SR.DashboardStartupScriptWarning);
						}
					}
				}
			}
			response.ServiceVersion = MSEnv.AppVersion;
			response.ServiceBitness = MSEnv.Is64BitProcess ? "64-bit" : "32-bit";
			response.ServiceBuildDate = MSEnv.AppBuildDate;
			// This is read directly from the store and is not gated by product type.
			response.ArchiveTotalMessageCount = handle.Instance.StatisticsNumberOfMessages;

			response.ArchiveFileGroupInformationAvailable = _host.ProductType != ProductType.ServiceProviderEdition;
			if (response.ArchiveFileGroupInformationAvailable)
			{
				response.ArchiveFileGroupCount = fileGroups.Count;
				// Find returns the first group requested as Current. If there is none, the
				// location stays unset.
				var currentFileGroup = fileGroups.Find(m => m.RequestedState == FileGroupState.Current);
				if (currentFileGroup != null)
				{
					response.ArchiveCurrentFileGroupLocation = currentFileGroup.Name;
				}
			}

			// The cache is requested again before its remaining fields are read.
			ComplianceConfigCacheNeeded();
			response.ComplianceGlobalLegalHoldEnabled = _complianceConfigCache.GlobalLegalHoldEnabled;
			response.ComplianceAdminPreviewBlocked = _complianceConfigCache.AdminPreviewBlocked;
			// The total counts only event types used by this product type. The enabled count is
			// the cache's array length.
			response.ComplianceAuditEventTypesTotal = AuditEventTypes.All().Count(m => m.IsUsed(_host.ProductType));
			response.ComplianceAuditEventTypesEnabled = _complianceConfigCache.EnabledEventTypes.Length;
			// Access counts as enabled when the user list contains the account "$archiveadmin".
			response.ComplianceArchiveAdminAccessEnabled = (handle.Instance.UserList(false, false).FindIndex(m => m.UserName == "$archiveadmin") != -1);
			response.CompliancePasswordPolicyEnabled = _complianceConfigCache.PasswordPolicyEnabled;

			response.ActivityLoggedOnUserCount = ActivityTracker.Global.GetLoggedOnUserCount();
			response.UserCount = handle.Instance.UserCount();

			if (_host.ProductType == ProductType.ServiceProviderEdition && response.ComplianceArchiveAdminAccessEnabled)
			{
				// On ServiceProviderEdition that account is not counted, so 11 users including
				// $archiveadmin are reported as 10.
				response.UserCount--;
			}

			// Only a true setting counts, so a false or null value falls to the else branch.
			if (_host.ProductType != ProductType.ServiceProviderEdition && handle.Instance.UpdateCheckSettings.Enabled == true)
			{
				var updateCheckData = handle.Instance.UpdateStatus;
				response.UpdateAvailable = updateCheckData.UpdateAvailable;
				response.UpdateVersion = updateCheckData.Version;
				response.UpdateBuildDate = updateCheckData.BuildDate;
				response.UpdateDownloadUrl = updateCheckData.DownloadUrl;
				response.UpdateChangelogUrl = updateCheckData.ChangelogUrl;
				response.UpdateNoticesUrl = updateCheckData.UpdateNoticesUrl;
				response.UpdateWebsiteUrl = updateCheckData.WebsiteUrl;
			}
			else
			{
				response.UpdateAvailable = UpdateAvailability.No;
			}

			if (_host.ProductType == ProductType.Home)
			{
				// If the web client version cannot be determined, the service version is used
				// instead.
				response.WebClientCurrentVersion = GetWebClientVersion() ?? MSEnv.AppVersion;
				var webclientUpdateCheck = handle.Instance.UpdateStatusWebClient;
				response.WebClientUpdateAvailable = webclientUpdateCheck.UpdateAvailable;
				response.WebClientUpdateVersion = webclientUpdateCheck.Version;
				response.WebClientUpdateBuildDate = webclientUpdateCheck.BuildDate;
				response.WebClientUpdateChangelogUrl = webclientUpdateCheck.ChangelogUrl;
			}
			else
			{
				response.WebClientUpdateAvailable = UpdateAvailability.No;
			}

			// These flags collapse any number of profile results into at most one message per
			// kind.
			bool profileArchivingErrorsExist = false;
			bool profileArchivingWarningsExist = false;
			bool profileArchivingCancelledExist = false;

			bool profileExportErrorsExist = false;
			bool profileExportWarningsExist = false;
			bool profileExportCancelledExist = false;

			var profiles = handle.Instance.ProfileList();
			IProfileHost hostContext = ProfileHostFactory.Create(this, context.RemoteInfo, context.Session.SessionID);
			var profileHost = new ProfileHost(hostContext, _mailboxCache);
			// Each configured profile is instantiated through the profile host. One outbound
			// profile without a secure connection is enough to raise the warning.
			if (profiles.Select(p => RalviRio.ServiceFoundation.Profile.ProfileFactory.FromConfiguration(p, profileHost)).OfType<OutboundProfile>().Any(p => !p.OutboundConnectionSecure))
			{
				response.Messages
					.Warning(SR.DashboardMsgProfilesInsecureOutboundConnection);
			}

			// Statuses whose profile is not in the list are ignored.
			foreach (var status in handle.Instance.ProfileStatusList(null, 'I', 'B', 'E'))
			{
				var profile = profiles.FindByProfileID(status.ProfileID);
				if (profile != null)
				{
					switch (status.LastResultType)
					{
						case ManagedWorkerResultType.Cancelled:
							// Type 'E' goes to the export flags, and every other profile type goes
							// to the archiving flags.
							if (profile.Type == 'E')
							{
								profileExportCancelledExist = true;
							}
							else
							{
								profileArchivingCancelledExist = true;
							}
							break;

						// These four result types all count as errors. Result types not listed in
						// this switch set no flag.
						case ManagedWorkerResultType.Failed:
						case ManagedWorkerResultType.Disconnected:
						case ManagedWorkerResultType.ThreadAbort:
						case ManagedWorkerResultType.CompletedWithErrors:
							if (profile.Type == 'E')
							{
								profileExportErrorsExist = true;
							}
							else
							{
								profileArchivingErrorsExist = true;
							}
							break;

						case ManagedWorkerResultType.CompletedWithWarnings:
							if (profile.Type == 'E')
							{
								profileExportWarningsExist = true;
							}
							else
							{
								profileArchivingWarningsExist = true;
							}
							break;
					}
				}
			}

			if (profileArchivingErrorsExist)
			{
				response.Messages
					.Error(SR.DashboardMsgArchivingProfilesFailed)
					.Tag = "DashboardArchivingProfileIssue";
			}
			if (profileArchivingCancelledExist)
			{
				response.Messages
					.Warning(SR.DashboardMsgArchivingProfilesCancelled)
					.Tag = "DashboardArchivingProfileIssue";
			}
			if (profileArchivingWarningsExist)
			{
				response.Messages
					.Warning(SR.DashboardMsgArchivingProfilesCompletedWithWarnings)
					.Tag = "DashboardArchivingProfileIssue";
			}

			if (profileExportErrorsExist)
			{
				response.Messages
					.Error(SR.DashboardMsgExportProfilesFailed)
					.Tag = "DashboardExportProfileIssue";
			}
			if (profileExportCancelledExist)
			{
				response.Messages
					.Warning(SR.DashboardMsgExportProfilesCancelled)
					.Tag = "DashboardExportProfileIssue";
			}
			if (profileExportWarningsExist)
			{
				response.Messages
					.Warning(SR.DashboardMsgExportProfilesCompletedWithWarnings)
					.Tag = "DashboardExportProfileIssue";
			}

			if (_host.ProductType == ProductType.Home)
			{
				// The warning applies once the timestamp is more than seven days old. The hide
				// property must be exactly true to suppress it, so a missing value still shows the
				// warning.
				if (_backupWarningTimestamp < DateTime.UtcNow.AddDays(-7))
				{
					if (handle.Instance.Properties.ReadBoolean("public.backup.hideNotDetectedWarningMessage") != true)
					{
						response.Messages
							.Warning(SR.DashboardMsgBackupNotDetectedWarning)
							.Tag = "OnlineHelpBackup";
					}
				}
			}

			bool jobErrorsExist = false;
			bool jobWarningsExist = false;
			bool jobCancelledExist = false;
			// Jobs are grouped the same way as profiles, with one message per kind.
			foreach (var job in jobs)
			{
				switch (job.LastResultType)
				{
					case ManagedWorkerResultType.Cancelled:
						jobCancelledExist = true;
						break;

					case ManagedWorkerResultType.Failed:
					case ManagedWorkerResultType.Disconnected:
					case ManagedWorkerResultType.ThreadAbort:
					case ManagedWorkerResultType.CompletedWithErrors:
						jobErrorsExist = true;
						break;

					case ManagedWorkerResultType.CompletedWithWarnings:
						jobWarningsExist = true;
						break;
				}
			}
			if (jobErrorsExist)
			{
				response.Messages
					.Error(SR.DashboardMsgJobFailed)
					.Tag = "DashboardJobIssue";
			}
			if (jobCancelledExist)
			{
				response.Messages
					.Warning(SR.DashboardMsgJobCancelled)
					.Tag = "DashboardJobIssue";
			}
			if (jobWarningsExist)
			{
				response.Messages
					.Warning(SR.DashboardMsgJobCompletedWithWarnings)
					.Tag = "DashboardJobIssue";
			}

			if (_host.ProductType != ProductType.ServiceProviderEdition)
			{
				// Groups with a non-null Error count as failed. One failure uses the singular
				// text, and two or more pass the count.
				var fileGroupsOpenFailed = fileGroups.FindAll(m => m.Error != null).Count;
				if (fileGroupsOpenFailed > 0)
				{
					response.Messages
						.Error(fileGroupsOpenFailed > 1 ? SR.DashboardMsgFileGroupOpenFailed(fileGroupsOpenFailed) : SR.DashboardMsgFileGroupOpenFailedSingular)
						.Tag = "DashboardMsgFileGroupOpenFailed";
				}
				// This check is independent of the count above and shares its tag.
				if (!handle.Instance.CanRunArchiveProfiles())
				{
					response.Messages
						.Error(SR.DashboardMsgNotAllFileGroupsReady)
						.Tag = "DashboardMsgFileGroupOpenFailed";
				}
			}

			if (_host.ProductType != ProductType.ServiceProviderEdition)
			{
				// A null NeedsUpgrade counts as not needing an upgrade.
				var fileGroupsNeedingUpgrade = fileGroups.FindAll(m => m.NeedsUpgrade.HasValue && m.NeedsUpgrade.Value).Count;
				if (fileGroupsNeedingUpgrade > 0)
				{
					response.Messages
						.Warning(fileGroupsNeedingUpgrade > 1 ? SR.DashboardMsgFileGroupUpgradeNeeded(fileGroupsNeedingUpgrade) : SR.DashboardMsgFileGroupUpgradeNeededSingular)
						.Tag = "DashboardMsgFileGroupUpgradeNeeded";
				}
			}

			if (_host.ProductType == ProductType.Home)
			{
				var baseDirectory = handle.Instance.Properties.ReadString("system.storeAutoCreate.baseDirectory");
				var contentDirectory = handle.Instance.Properties.ReadString("system.storeAutoCreate.contentDirectory");
				var indexDirectory = handle.Instance.Properties.ReadString("system.storeAutoCreate.indexDirectory");
				// Because && binds tighter than ||, a directory is flagged only when it is
				// non-empty and fails validation. Empty settings pass.
				if (!String.IsNullOrEmpty(baseDirectory) && !PathValidator.IsValidPathInput(baseDirectory, true) ||
					!String.IsNullOrEmpty(contentDirectory) && !PathValidator.IsValidPathInput(contentDirectory, true) ||
					!String.IsNullOrEmpty(indexDirectory) && !PathValidator.IsValidPathInput(indexDirectory, true))
				{
					response.Messages
						.Error(SR.DashboardMsgAutoCreateStoreSettingsInvalid)
						.Tag = "DashboardMsgAutoCreateStoreSettingsInvalid";
				}

				var autoCreateMode = handle.Instance.Properties.ReadString("system.storeAutoCreate.mode");
				var autoCreateStatus = handle.Instance.Properties.ReadString("system.storeAutoCreate.status");
				if ((autoCreateMode == "legacy"))
				{
					response.Messages
						.Warning(SR.DashboardMshAutoCreateStoreDeprecatedSettings)
						.Tag = "DashboardMsgAutoCreateStoreDeprecatedSettings";
				}
				// The failed status reuses the tag of the invalid-settings message.
				if (autoCreateStatus == "failed")
				{
					response.Messages
						.Error(SR.DashboardMshAutoCreateStoreFailed)
						.Tag = "DashboardMsgAutoCreateStoreSettingsInvalid";
				}
			}

			if (_host.ProductType != ProductType.ServiceProviderEdition)
			{
				var indexesNeedingRebuild = indexes.FindAll(m => m.RebuildRequired).Count;
				if (indexesNeedingRebuild > 0)
				{
					response.Messages
						.Error(indexesNeedingRebuild > 1 ? SR.DashboardMsgSearchIndexRebuildNeeded(indexesNeedingRebuild) : SR.DashboardMsgSearchIndexRebuildNeededSingular)
						.Tag = "DashboardMsgSearchIndexRebuildNeeded";
				}
			}

			var licenseInfo = LicenseInfo;
			if (licenseInfo.IsValid && licenseInfo.SupportExpiryDate.HasValue)
			{
				// Dates are compared at day granularity against UTC today. An expiry dated today
				// is not yet expired and falls into the 30-day notice.
				if (licenseInfo.SupportExpiryDate.Value.Date < DateTime.UtcNow.Date)
				{
					response.Messages.Warning(SR.DashboardMsgSupportContractExpired(licenseInfo.SupportExpiryDate.Value.ToShortDateString()))
						.Tag = "SupportContractExpired";
				}
				else if (licenseInfo.SupportExpiryDate.Value.Date < DateTime.UtcNow.Date.AddDays(30))
				{
					response.Messages.Information(SR.DashboardMsgSupportContractWillExpire(licenseInfo.SupportExpiryDate.Value.ToShortDateString()))
						.Tag = "SupportContractWillExpire";
				}
			}

			// A missing or whitespace-only setting gives an information message.
			if (string.IsNullOrWhiteSpace(handle.Instance.Properties.ReadString("system.archiving.indexAttachments")))
			{
				response.Messages
					.Information(SR.DashboardMsgSearchIndexAttachmentFilterMissing)
					.Tag = "IndexAttachmentFilterMissing";
			}

			// Home skips the SMTP and directory-service checks.
			if (_host.ProductType != ProductType.Home)
			{
				string smtpServer = handle.Instance.Properties["smtp.default.server"];
				string fromEmailAddress = handle.Instance.Properties["smtp.default.fromEmailAddress"];
				string rcptEmailAddresses = handle.Instance.Properties["smtp.default.rcptEmailAddresses"];
				// Any empty field makes the settings count as incomplete, and then the address and
				// protocol checks are skipped.
				if (string.IsNullOrEmpty(smtpServer)
					|| string.IsNullOrEmpty(fromEmailAddress)
					|| string.IsNullOrEmpty(rcptEmailAddresses))
				{
					response.Messages
						.Information(SR.DashboardMsgSmtpSettingsIncomplete)
						.Tag = "SmtpSettingsIncomplete";
				}
				else
				{
					if (!EmailValidator.IsEmailAddress(fromEmailAddress))
					{
						response.Messages.Warning(SR.DashboardMsgSmtpSettingsSenderEmailInvalid).Tag = "SmtpSettingsIncomplete";
					}

					// Only one warning is added, at the first invalid recipient, and the loop then
					// stops.
					foreach (var recipient in StringUtilities.SafeSplit(rcptEmailAddresses, ','))
					{
						if (!EmailValidator.IsEmailAddress(recipient))
						{
							response.Messages.Warning(SR.DashboardMsgSmtpSettingsRecipientEmailInvalid).Tag = "SmtpSettingsIncomplete";
							break;
						}
					}

					string smtpProtocol = handle.Instance.Properties["smtp.default.protocol"];
					// With no protocol set, the security check is skipped. A secure protocol is
					// still reported when ignoreSSLWarnings is "1".
					if (smtpProtocol != null)
					{
						var ignoreSslWarnings = handle.Instance.Properties["smtp.default.ignoreSSLWarnings"] == "1";
						if (!ProtocolSecurity.IsSecureProtocol(smtpProtocol) || ignoreSslWarnings)
						{
							response.Messages.Warning(SR.DashboardMsgSmtpSettingsInsecureConnection).Tag = "SmtpSettingsIncomplete";
						}
					}
				}

				// The settings type is chosen from "public.ldap.type", created, and then filled
				// from the store properties.
				var ldap_params = (DirectoryServiceSettings)Activator.CreateInstance(DirectoryServiceFactory.GetConfigurationType(DirectoryServiceFactory.FromInternalType(handle.Instance.Properties.ReadString("public.ldap.type"))));
				ldap_params.ReadProperties(_host.ProductType, handle.Instance.Properties);

				if (ldap_params.ConnectionType == DirectoryConnectionType.NetworkInsecure)
				{
					response.Messages.Warning(SR.DashboardMsgDirectoryServiceInsecureConnection)
						.Tag = "PageDirectoryServices";
				}

				// Only settings of type DirectoryConnection that use the "IMAP" protocol trigger
				// this warning.
				var googlesapParams = ldap_params as DirectoryConnection;
				if(googlesapParams != null && googlesapParams.AuthenticationProtocol == "IMAP")
				{
					response.Messages.Warning(SR.DashboardMsgGoogleAppsDeprecatedAuthenticationMethod)
						.Tag = "PageDirectoryServices";
				}

				// A missing MFA default counts as off. The out values of UseOpenIDConnect are
				// discarded, and only its result is used.
				var mfaEnabled = handle.Instance.Properties.ReadBoolean("public.ldap.defaultPriv.mfa") ?? false;
				if(mfaEnabled && UseOpenIDConnect(handle, out string _, out string _, out string _))
				{
					response.Messages.Warning(SR.DashboardMsgOIDCMFAIncompatibility)
						.Tag = "PageDirectoryServices";
				}
			}

			if (_host.ProductType == ProductType.Home)
			{
				var cert = CertificateStore.GetEffectiveCertificateFromStore(false, TlsSettings.Instance.TlsCertificateThumbprint);
				if (cert != null)
				{
					// This compares against local time. TotalDays is fractional and truncated for
					// the message, so 3.9 days shows as 3.
					var rest = cert.NotAfter - DateTime.Now;
					var days = rest.TotalDays;
					if (days < 0)
					{
						if (TlsSettings.Instance.LetsEncryptEnabled)
						{
							response.Messages.Error(SR.DashboardLetsEncryptCertificateExpired);
						}
						else
						{
							response.Messages.Error(SR.DashboardManualCertificateExpired);
						}
					}
					else if (days <= 28)
					{
						if (TlsSettings.Instance.LetsEncryptEnabled)
						{
							response.Messages.Error(SR.DashboardLetsEncryptCertificateAboutToExpire((int)days));
						}
						else
						{
							response.Messages.Warning(SR.DashboardManualCertificateAboutToExpire((int)days));
						}
					}
				}
			}
			{
				// Both flags cover all credentials, so each message appears at most once.
				var credentialCertificateHasExpired = false;
				var credentialCertificateIsExpiring = false;
				{
					var now = DateTime.Now;
					// The 28-day window matches the number passed to the expiring message below.
					var expiring = now.AddDays(28);

					foreach (var it in handle.Instance.CredentialsGet())
					{
						switch (it.Type)
						{
							// Only Office365_Modern credentials are checked, and other types leave
							// both flags unchanged.
							case CredentialType.Office365_Modern:
								var expiration = it.SettingAs<CredentialSettings>().Certificate.GetExpirationDate();
								if (expiration < now)
								{
									credentialCertificateHasExpired = true;
								}
								else if (expiration <= expiring)
								{
									credentialCertificateIsExpiring = true;
								}
								break;
						}

						// Once both flags are set, no further credential can change the outcome.
						if (credentialCertificateIsExpiring && credentialCertificateHasExpired)
						{
							break;
						}
					}

					if (credentialCertificateHasExpired)
					{
						response.Messages.Error(SR.DashboardMessageCredentialCertificateHasExpired);
					}

					if (credentialCertificateIsExpiring)
					{
						response.Messages.Warning(SR.DashboardMessageCredentialCertificateIsExpiring(28));
					}
				}
			}
		}

		// Sorting happens last, so every message added above is included.
		response.Messages.Sort(InternalCompareUserMessages);

		return response;
	}

	/// <summary>
	/// Orders messages by descending numeric Type. Ties are ordered by descending text, compared
	/// case-insensitively, so among equal types "Zeta" comes before "alpha".
	/// </summary>
	private static int InternalCompareUserMessages(ServerMessage m1, ServerMessage m2)
	{
		var result = ((int)(m2.Type)).CompareTo((int)(m1.Type));
		if (result == 0)
		{
			result = String.Compare(m2.Text, m1.Text, StringComparison.InvariantCultureIgnoreCase);
		}
		return result;
	}
}
