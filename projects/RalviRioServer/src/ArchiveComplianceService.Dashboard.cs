/*
 * Builds the archive administrator's dashboard: what the server, the archive and its compliance
 * settings look like, plus a list of messages about problems found. DashboardGetInfo first checks
 * that the caller is an archive admin. It then holds one store lease while it reads file groups,
 * indexes, jobs, profiles, credentials, store properties and the compliance config cache. It fills
 * DashboardInfo with counts and version details and adds information, warning and error messages,
 * most with a Tag string. The product type decides which checks run, and a cloud archive admin on
 * the provider edition sees fewer compliance messages. InternalCompareUserMessages sorts the
 * messages before they are returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using RalviRio.Common;
using RalviRio.Common.ActiveCloud;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using RalviRio.Core.Types;
using RalviRio.ServiceFoundation;

internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost {

	DashboardInfo ISessionHost<AccessContext>.DashboardGetInfo(AccessContext context, DateTime sevenDaysAgoDateUtc) {

		// The permission check runs before the store lease is taken, so a caller without
		// IsArchiveAdmin gets no store access and no partial result.
		context.Require(p => p.IsArchiveAdmin);

		DashboardInfo ret = new DashboardInfo();
		ServerEnvironment mseConfig = ServerEnvironment.Instance;

		// All store reads below share this one lease. It is disposed before the messages are
		// sorted, so sorting needs only ret.
		using (InstanceLease store = GetStoreHandle("DashboardGetInfo")) {

			// Get basic server info
			ret.Messages = new MessageList2();

			// In safe mode, Server adds a warning tagged for the online help, the provider edition
			// adds the same warning without a tag, and any other product type adds nothing because
			// the switch has no default.
			if (_safeMode) {
				switch (_host.ProductType) {
					case ProductType.Server:
						ret.Messages.Warning(SR.DashboardMsgSafeModeActive).Tag = "OnlineHelpSafeMode";
						break;

					case ProductType.ServiceProviderEdition:
						ret.Messages.Warning(SR.DashboardMsgSafeModeActive);
						break;
				}

			}

			// File groups, indexes and jobs are read once here and reused by the retention checks
			// and by the later file group, index and job sections.
			FileGroupList fileGroupList = store.Instance.FileGroupList(false);
			IndexInfoList indexList = store.Instance.IndexList();
			List<Job> jobs = store.Instance.GetJobs(null).ToList();

			// This runs before _complianceConfigCache is read here and again before the compliance
			// fields further down.
			ComplianceConfigCacheNeeded();
			RetentionPolicies complianceFolder = _complianceConfigCache.RetentionPolicies;
			ret.ComplianceRetentionPoliciesCount = complianceFolder.Count;
			ret.ComplianceRetentionPoliciesEnabledCount = complianceFolder.Count(r => r.Enabled);
			ret.ComplianceRetentionPoliciesAutomaticDeletionCount = complianceFolder.Count(r => r.Enabled && r.Delete);

			// The returned value is a flag set. The checks below test single flags with IsSet,
			// except the provider-edition switch, which matches whole values.
			RetentionPolicyErrors retentionPolicyErrors = GetRetentionPolicyErrors(complianceFolder, fileGroupList, indexList, false);

			// The policy named is the first one whose SearchCriteria is present and not valid. A
			// null SearchCriteria counts as valid through the "?? true", and if no policy matches,
			// null is passed as the name.
			if (retentionPolicyErrors.IsSet(RetentionPolicyErrors.InvalidSearchCriteria) && !((IAccessControl)context).IsCloudArchiveAdmin) {
				ret.Messages.Warning(SR.DashboardMsgRetentionPoliciesInvalidSearchCriteria(complianceFolder.FirstOrDefault(x => !(x.SearchCriteria?.IsValid() ?? true))?.Name)).Tag = "DashboardComplianceIssue";
			}

			// The remaining retention checks run only when at least one policy is enabled and at
			// least one file group exists. With zero file groups, none of these messages appear.
			if (ret.ComplianceRetentionPoliciesEnabledCount > 0 && fileGroupList.Count > 0) {

				// A cloud archive admin on the provider edition never sees the missing-job
				// warning. Everyone else sees it when a policy deletes automatically and no job
				// with action "ProcessRetentionPolicies" has an enabled schedule.
				if (_host.ProductType != ProductType.ServiceProviderEdition || !((IAccessControl)context).IsCloudArchiveAdmin) {
					if (ret.ComplianceRetentionPoliciesAutomaticDeletionCount > 0 &&
						!jobs.Any(j => j.Action == "ProcessRetentionPolicies" && j.JobSchedule.Enabled)) {
						ret.Messages.Warning(SR.DashboardMsgRetentionPoliciesNoJob).Tag = "DashboardJobIssue";
					}
				}

				if (_complianceConfigCache.GlobalLegalHoldEnabled) {
					ret.Messages.Information(SR.DashboardMsgRetentionPoliciesLegalHold)
						.Tag = "DashboardComplianceIssue";
				}

				// Provider-edition users who are not cloud admins get one generic message instead
				// of the specific ones below.
				if (_host.ProductType == ProductType.ServiceProviderEdition && !((IAccessControl)context).IsCloudArchiveAdmin) {
					// The case labels match exact values. None and InvalidSearchCriteria alone add
					// nothing here, but a combination such as InvalidSearchCriteria plus
					// ArchiveStoreDisabled falls to default and adds the generic warning.
					switch (retentionPolicyErrors) {
						case RetentionPolicyErrors.None:
							break;
						case RetentionPolicyErrors.InvalidSearchCriteria:
							break;
						default:
							ret.Messages.Warning(SR.DashboardMsgRetentionPoliciesCloudCommon);
							break;
					}
				} else {
					// Each error flag that is set adds its own warning, so several store problems
					// give several messages.
					if (retentionPolicyErrors.IsSet(RetentionPolicyErrors.ArchiveStoreDisabled)) {
						ret.Messages.Warning(SR.DashboardMsgRetentionPoliciesStoresDisabled)
							.Tag = "DashboardFileGroupIssue";
					}
					if (retentionPolicyErrors.IsSet(RetentionPolicyErrors.ArchiveStoreError)) {
						ret.Messages.Warning(SR.DashboardMsgRetentionPoliciesStoresError)
							.Tag = "DashboardFileGroupIssue";
					}
					if (retentionPolicyErrors.IsSet(RetentionPolicyErrors.ArchiveStoreNeedsUpgrade)) {
						ret.Messages.Warning(SR.DashboardMsgRetentionPoliciesStoresNeedsUpgrade)
							.Tag = "DashboardFileGroupIssue";
					}
					if (retentionPolicyErrors.IsSet(RetentionPolicyErrors.ArchiveStoreWriteProtected)) {
						ret.Messages.Warning(SR.DashboardMsgRetentionPoliciesStoresWriteProtected)
							.Tag = "DashboardFileGroupIssue";
					}
					if (retentionPolicyErrors.IsSet(RetentionPolicyErrors.IndexNeedsRebuild)) {
						ret.Messages.Warning(SR.DashboardMsgRetentionPoliciesIndexNeedsRebuild)
							.Tag = "DashboardMsgSearchIndexRebuildNeeded";
					}
				}
			}
			

			// Server info
			ret.ServerInformationAvailable = _host.ProductType != ProductType.ServiceProviderEdition;
			if (ret.ServerInformationAvailable) {
				ret.ServerName = Environment.MachineName;
				// The OS text gets a bitness suffix, for example a name followed by " (64-bit)".
				ret.ServerOperatingSystem = mseConfig.OperatingSystem + " " + (MSEnv.Is64BitOperatingSystem ? "(64-bit)" : "(32-bit)");
				ret.ServerProcessor = mseConfig.Processor;
				ret.ServerTotalPhysicalMemory = mseConfig.TotalPhysicalMemory;
				List<DashboardDriveInfo> drives = new List<DashboardDriveInfo>();
				// Only removable and fixed drives for which GetDiskFreeSpaceEx succeeds are
				// listed. Any exception while listing drives is swallowed, and the drives
				// collected up to that point are kept.
				try {
					string[] logicalDrives = Directory.GetLogicalDrives();
					foreach (string logicalDrive in logicalDrives) {
						switch ((DriveType)NativeMethods.GetDriveType(logicalDrive)) {
							case DriveType.Removable:
							case DriveType.Fixed:
								if (NativeMethods.GetDiskFreeSpaceEx(logicalDrive, out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes)) {
									DashboardDriveInfo driveInfo = new DashboardDriveInfo();
									driveInfo.Name = string.Format("Disk ({0})", logicalDrive);
									driveInfo.DriveLetter = logicalDrive;
									driveInfo.TotalFreeSpace = totalNumberOfFreeBytes;
									driveInfo.TotalSize = totalNumberOfBytes;
									drives.Add(driveInfo);
								}
								break;
						}
					}
				} catch {} // avoid any exceptions
				// With no drives collected, ServerDrives is left unset rather than set to an empty
				// array.
				if (drives.Count > 0) {
					ret.ServerDrives = drives.ToArray();
				}

				if (_host.ProductType == ProductType.Server) {
					string startupScriptPath = Path.Combine(MSEnv.AppDir, MSConstants.RalvirioStartupScript);
					if (File.Exists(startupScriptPath)) {
						// Each line is trimmed of spaces and '@' and lowercased before the test. A
						// line "@NET USE Z: \\host\share" becomes "net use z: ..." and triggers
						// the warning.
						if (File.ReadAllLines(startupScriptPath).Any(x => x.Trim(' ', '@').ToLowerInvariant().StartsWith("net use "))) {
							ret.Messages.Warning(SR.DashboardStartupScriptWarning);
						}
					}
				}
			}

			// Archive info
			ret.ServiceVersion = MSEnv.AppVersion;
			ret.ServiceBitness = MSEnv.Is64BitProcess ? "64-bit" : "32-bit";
			ret.ServiceBuildDate = MSEnv.AppBuildDate;
			ret.ArchiveTotalMessageCount = store.Instance.StatisticsNumberOfMessages;

			ret.ArchiveFileGroupInformationAvailable = _host.ProductType != ProductType.ServiceProviderEdition;
			if (ret.ArchiveFileGroupInformationAvailable) {
				ret.ArchiveFileGroupCount = fileGroupList.Count;
				// The location shown is the first file group whose requested state is Current. If
				// there is none, the location stays unset.
				FileGroup fileGroup = fileGroupList.Find(m => m.RequestedState == FileGroupState.Current);
				if (fileGroup != null) {
					ret.ArchiveCurrentFileGroupLocation = fileGroup.Name;
				}
			}

			// Compliance config, audit event types, technical archive admin
			ComplianceConfigCacheNeeded();
			ret.ComplianceGlobalLegalHoldEnabled = _complianceConfigCache.GlobalLegalHoldEnabled;
			ret.ComplianceAdminPreviewBlocked = _complianceConfigCache.AdminPreviewBlocked;
			// Only catalog event types used by the current product type are counted, while the
			// enabled count comes straight from the cache array length.
			ret.ComplianceAuditEventTypesTotal = AuditEventCatalog.All().Count(m => m.IsUsed(_host.ProductType));
			ret.ComplianceAuditEventTypesEnabled = _complianceConfigCache.EnabledEventTypes.Length;
			// Archive admin access counts as enabled when the user list contains an entry named
			// exactly "$archiveadmin".
			ret.ComplianceArchiveAdminAccessEnabled = store.Instance.UserList(false, false).FindIndex(m => m.UserName == "$archiveadmin") != -1;
			ret.CompliancePasswordPolicyEnabled = _complianceConfigCache.PasswordPolicyEnabled;
								
			// Users and activity
			ret.ActivityLoggedOnUserCount = SessionRegistry.Global.GetLoggedOnUserCount();
			ret.UserCount = store.Instance.UserCount();
			// Technical archive admin is counted as user by @UserCount() in @MSEEmail.API
			if (_host.ProductType == ProductType.ServiceProviderEdition && ret.ComplianceArchiveAdminAccessEnabled) {
				// Example: with 5 users counted on the provider edition, one of them the technical
				// admin, UserCount becomes 4.
				ret.UserCount--;
			}

			// Updates
			if (_host.ProductType != ProductType.ServiceProviderEdition && store.Instance.UpdateCheckSettings.Enabled == true) {
				UpdateStatus updateMgr = store.Instance.UpdateStatus;
				ret.UpdateAvailable = updateMgr.UpdateAvailable;
				ret.UpdateVersion = updateMgr.Version;
				ret.UpdateBuildDate = updateMgr.BuildDate;
				ret.UpdateDownloadUrl = updateMgr.DownloadUrl;
				ret.UpdateChangelogUrl = updateMgr.ChangelogUrl;
				ret.UpdateNoticesUrl = updateMgr.UpdateNoticesUrl;
				ret.UpdateWebsiteUrl = updateMgr.WebsiteUrl;
			} else {
				// The provider edition, and update checks that are disabled or unset, report no
				// update and leave the other update fields unset.
				ret.UpdateAvailable = UpdateAvailability.No;
			}

			// Profile List
			ServerSessionContext profileHost = new ServerSessionContext(ServiceDispatcher.Create(this, context.RemoteInfo, context.Session.SessionID), _mailboxCache);
			// These six flags fold all profile statuses into at most one message per kind: failed,
			// cancelled or warned, each for archiving and for export profiles.
			bool profileFailed = false;
			bool profileCanceled = false;
			bool profileCompletedWarning = false;
			bool exportFailed = false;
			bool exportCanceled = false;
			bool exportCompletedWarning = false;
			ProfileList profiles = store.Instance.ProfileList(null, null, null);
			// Every profile is read through profileHost. Only those that implement
			// IOutboundConnection are checked, and one insecure connection is enough for the
			// warning.
			if (profiles.Select(p => profileHost.ReadProfile(p)).OfType<IOutboundConnection>().Any(p => !p.OutboundConnectionSecure)) {
				ret.Messages.Warning(SR.DashboardMsgProfilesInsecureOutboundConnection);
			}
			// Statuses are fetched for profile types 'I', 'B' and 'E'. Type 'E' sets the export
			// flags and the other types set the archiving flags.
			var list = store.Instance.ProfileStatusList(null, new[] { 'I', 'B', 'E' });
			foreach (ProfileStatus status in list) {
				// A status whose profile is not in the full profile list is skipped.
				Profile2 profile = profiles.FindByProfileID(status.ProfileID);
				if (profile == null) {
					continue;
				}

				// Disconnected, ThreadAbort and CompletedWithErrors count as failures. Result
				// types not listed leave all flags unchanged.
				switch (status.LastResultType) {
					case ManagedWorkerResultType.Cancelled:
						if (profile.Type == 'E') {
							exportCanceled = true;
						} else {
							profileCanceled = true;
						}
						break;
					case ManagedWorkerResultType.Failed:
					case ManagedWorkerResultType.Disconnected:
					case ManagedWorkerResultType.ThreadAbort:
					case ManagedWorkerResultType.CompletedWithErrors:
						if (profile.Type == 'E') {
							exportFailed = true;
						} else {
							profileFailed = true;
						}
						break;
					case ManagedWorkerResultType.CompletedWithWarnings:
						if (profile.Type == 'E') {
							exportCompletedWarning = true;
						} else {
							profileCompletedWarning = true;
						}
						break;
				}
			}
			if (profileFailed) {
				ret.Messages.Error(SR.DashboardMsgArchivingProfilesFailed).Tag = "DashboardArchivingProfileIssue";
			}
			if (profileCanceled) {
				ret.Messages.Warning(SR.DashboardMsgArchivingProfilesCancelled).Tag = "DashboardArchivingProfileIssue";
			}
			if (profileCompletedWarning) {
				ret.Messages.Warning(SR.DashboardMsgArchivingProfilesCompletedWithWarnings).Tag = "DashboardArchivingProfileIssue";
			}
			if (exportFailed) {
				ret.Messages.Error(SR.DashboardMsgExportProfilesFailed).Tag = "DashboardExportProfileIssue";
			}
			if (exportCanceled) {
				ret.Messages.Warning(SR.DashboardMsgExportProfilesCancelled).Tag = "DashboardExportProfileIssue";
			}
			if (exportCompletedWarning) {
				ret.Messages.Warning(SR.DashboardMsgExportProfilesCompletedWithWarnings).Tag = "DashboardExportProfileIssue";
			}

			if (_host.ProductType == ProductType.Server) {
				// Backup not detected
				if (_backupWarningTimestamp < DateTime.UtcNow.AddDays(BackupWarningThreshold)) {
					if (store.Instance.Properties.ReadBoolean("public.backup.hideNotDetectedWarningMessage") != true) {
						ret.Messages.Warning(SR.DashboardMsgBackupNotDetectedWarning)
							.Tag = "OnlineHelpBackup";
					}
				}
			}

            // EWS profile warnings
		    {
                // Proxy profiles are not allowed anymore (SEV-57) but effectively
			    // it can't happen in any supported upgrade scenario. Still, out of caution,
			    // display a warning if somebody should succeed at creating an EWS proxy
			    // profile anyway for whatever reason.
			    ProfileList profileList = store.Instance.ProfileList(null, null, 'I');
			    // Every inbound profile whose connector equals the proxy connector's internal name
			    // triggers the warning, but the loop stops at the first match, so it appears at
			    // most once.
			    string proxyProfileConnector = new ExchangeProxyConnector().GetInternalName();
			    for (int i = 0; i < profileList.Count; i++) {
			        if (profileList[i].Connector == proxyProfileConnector) {
			            ret.Messages.Warning(SR.DashboardMsgDeprecatedProxyProfile).Tag = "OnlineHelpArchiveInout";
			            break;
			        }
			    }
			    // Select is deferred, so each Any below enumerates the profile list again and
			    // calls ReadProfile again for each profile.
			    IEnumerable<ProfileRunner> profilesList = store.Instance.ProfileList(null, null, null).Select(p => profileHost.ReadProfile(p));
			    // The predicate is true for a multi-mailbox profile with neither archive mailbox
			    // nor public folders, a single-mailbox profile without archive mailbox, or any
			    // Office365GenericProfile.
			    if (profilesList.Any(x => {
			        {
			            Office365MultiMailboxProfile q = x as Office365MultiMailboxProfile;
			            if (q == null || q.ArchiveMailbox || q.PublicFolders)
			            {
			                Office365SingleMailboxProfile v = x as Office365SingleMailboxProfile;
			                if (v == null || v.ArchiveMailbox)
			                {
			                    return x is Office365GenericProfile;
			                }
			            }
			        }
			        return true;
			    })) {
			        ret.Messages.Warning(SR.DashboardMsgConvertableMicrosoft365Profile).Tag = "EWSConversion";
			    } else if (profilesList.Any(x => {
			        Office365MultiMailboxProfile z = x as Office365MultiMailboxProfile;
			        if (z == null || (!z.ArchiveMailbox && !z.PublicFolders)) {
			            Office365SingleMailboxProfile v = x as Office365SingleMailboxProfile;
			            return v != null && v.ArchiveMailbox;
			        }
			        return true;
			    })) {
                    ret.Messages.Warning(SR.DashboardMsgDeprecatedMicrosoft365Profile).Tag = "EWSConversion";
			    }
		    }

		    bool jobFailed = false;
			bool jobCanceled = false;
			bool jobCompletedWarning = false;
			// Job results map to the same categories as profile results, again giving at most one
			// message per category.
			foreach (Job j in jobs) {

				switch (j.LastResultType) {
					case ManagedWorkerResultType.Cancelled:
						jobCanceled = true;
						break;
					case ManagedWorkerResultType.Failed:
					case ManagedWorkerResultType.Disconnected:
					case ManagedWorkerResultType.ThreadAbort:
					case ManagedWorkerResultType.CompletedWithErrors:
						jobFailed = true;
						break;
					case ManagedWorkerResultType.CompletedWithWarnings:
						jobCompletedWarning = true;
						break;
				}
			}
			if (jobFailed) {
				ret.Messages.Error(SR.DashboardMsgJobFailed).Tag = "DashboardJobIssue";
			}
			if (jobCanceled) {
				ret.Messages.Warning(SR.DashboardMsgJobCancelled).Tag = "DashboardJobIssue";
			}
			if (jobCompletedWarning) {
				ret.Messages.Warning(SR.DashboardMsgJobCompletedWithWarnings).Tag = "DashboardJobIssue";
			}
							
			if (_host.ProductType != ProductType.ServiceProviderEdition) {
				// The count chooses the message form. One broken group gives the singular text,
				// and 3 give the plural text with the number 3.
				int brokenFileGroupsCount = fileGroupList.FindAll(m => m.Error != null).Count;
				if (brokenFileGroupsCount > 0) {
					ret.Messages.Error(brokenFileGroupsCount > 1 ? SR.DashboardMsgFileGroupOpenFailed(brokenFileGroupsCount) : SR.DashboardMsgFileGroupOpenFailedSingular).Tag = "DashboardMsgFileGroupOpenFailed";
				}
				// This error shares its tag with the broken file group error, so both point to the
				// same help target.
				if (!store.Instance.CanRunArchiveProfiles()) {
					ret.Messages.Error(SR.DashboardMsgNotAllFileGroupsReady).Tag = "DashboardMsgFileGroupOpenFailed";
				}
			}	

			if (_host.ProductType != ProductType.ServiceProviderEdition) {
				// A NeedsUpgrade value of null counts as not needing an upgrade.
				int outdatedFileGroupsCount = fileGroupList.FindAll(m => m.NeedsUpgrade != null && m.NeedsUpgrade.Value).Count;
				if (outdatedFileGroupsCount > 0) {
					ret.Messages.Warning(outdatedFileGroupsCount > 1 ? SR.DashboardMsgFileGroupUpgradeNeeded(outdatedFileGroupsCount) : SR.DashboardMsgFileGroupUpgradeNeededSingular).Tag = "DashboardMsgFileGroupUpgradeNeeded";
				}
			}

			// Unlike the checks around it, the external file group warning applies to every
			// product type.
			if(fileGroupList.Any(i => i.Properties.IsExternalFileGroup)) {
				ret.Messages.Warning(SR.DashboardMsgFileGroupExternalDeprecated).Tag = "DashboardMsgFileGroupExternalDeprecation";
			}

			if (_host.ProductType == ProductType.Server) {
				// Validate auto create stores settings
				string autoCreateBaseDirectory = store.Instance.Properties.ReadString("system.storeAutoCreate.baseDirectory");
				string autoCreateContentDirectory = store.Instance.Properties.ReadString("system.storeAutoCreate.contentDirectory");
				string autoCreateIndexDirectory = store.Instance.Properties.ReadString("system.storeAutoCreate.indexDirectory");
				// An empty or null directory setting is accepted. Only a non-empty value that
				// fails IsValidPathInput raises the error.
				if ((!string.IsNullOrEmpty(autoCreateBaseDirectory) && !PathHelper.IsValidPathInput(autoCreateBaseDirectory, true)) ||
					(!string.IsNullOrEmpty(autoCreateContentDirectory) && !PathHelper.IsValidPathInput(autoCreateContentDirectory, true)) ||
					(!string.IsNullOrEmpty(autoCreateIndexDirectory) && !PathHelper.IsValidPathInput(autoCreateIndexDirectory, true))) {
					ret.Messages.Error(SR.DashboardMsgAutoCreateStoreSettingsInvalid).Tag = "DashboardMsgAutoCreateStoreSettingsInvalid";
				}

				string autoCreateMode = store.Instance.Properties.ReadString("system.storeAutoCreate.mode");
				string autoCreateStatus = store.Instance.Properties.ReadString("system.storeAutoCreate.status");

				// Mode "legacy" gives a warning and status "failed" gives an error. Both use
				// exact, case-sensitive string matches.
				if (autoCreateMode == "legacy") {
					ret.Messages.Warning(SR.DashboardMshAutoCreateStoreDeprecatedSettings).Tag = "DashboardMsgAutoCreateStoreDeprecatedSettings";
				}
				if (autoCreateStatus == "failed") {
					ret.Messages.Error(SR.DashboardMshAutoCreateStoreFailed).Tag = "DashboardMsgAutoCreateStoreSettingsInvalid";
				}
			}

			if (_host.ProductType != ProductType.ServiceProviderEdition) {
				// Check for index rebuild
				int indexRebuildCount = indexList.FindAll(m => m.RebuildRequired).Count;
				// One index needing a rebuild gives the singular message, and more than one give
				// the count.
				if (indexRebuildCount > 0) {
					ret.Messages.Error(indexRebuildCount > 1 ? SR.DashboardMsgSearchIndexRebuildNeeded(indexRebuildCount) : SR.DashboardMsgSearchIndexRebuildNeededSingular).Tag = "DashboardMsgSearchIndexRebuildNeeded";
				}
			}

            // Check for license support expiry
		    LicenseDetails licenseInfo = LicenseInfo;
		    // When SupportExpiryDate is null, both lifted comparisons are false, so no support
		    // message is added.
		    if (licenseInfo.IsValid) {
			    // Example with today as the 10th: an expiry on the 9th gives the expired warning,
			    // one on the 25th falls within 30 days and gives the information message, and one
			    // 40 days out gives nothing.
			    if (licenseInfo.SupportExpiryDate?.Date < DateTime.UtcNow.Date) {
			        ret.Messages.Warning(SR.DashboardMsgSupportContractExpired(licenseInfo.SupportExpiryDate?.ToShortDateString())).Tag = "SupportContractExpired";
			    } else if (licenseInfo.SupportExpiryDate?.Date < DateTime.UtcNow.Date.AddDays(30)) {
			        ret.Messages.Information(SR.DashboardMsgSupportContractWillExpire(licenseInfo.SupportExpiryDate?.ToShortDateString())).Tag = "SupportContractWillExpire";
			    }
			}

			// Check for per-attachment search indexing configuration
			if (string.IsNullOrWhiteSpace(store.Instance.Properties.ReadString("system.archiving.indexAttachments"))) {
				// A blank or whitespace-only attachment indexing setting counts as missing.
				ret.Messages.Information(SR.DashboardMsgSearchIndexAttachmentFilterMissing).Tag = "IndexAttachmentFilterMissing";
			}

			// Check that the SMTP configuration is complete
			if (_host.ProductType != ProductType.Home) {
				// The Home product skips both the SMTP checks and the directory service checks.
				string smtpServer = store.Instance.Properties["smtp.default.server"];
				string senderEmailAddress = store.Instance.Properties["smtp.default.fromEmailAddress"];
				string recipientEmailAddresses = store.Instance.Properties["smtp.default.rcptEmailAddresses"];
				// If any of server, sender or recipients is empty, only the incomplete notice is
				// shown and the address and connection checks are skipped.
				if (string.IsNullOrEmpty(smtpServer) || string.IsNullOrEmpty(senderEmailAddress) || string.IsNullOrEmpty(recipientEmailAddresses)) {
					ret.Messages.Information(SR.DashboardMsgSmtpSettingsIncomplete)
						.Tag = "SmtpSettingsIncomplete";
				} else {
					if (!string.IsNullOrEmpty(senderEmailAddress)) {
						if (!EmailValidator.IsEmailAddress(senderEmailAddress)) {
							ret.Messages.Warning(SR.DashboardMsgSmtpSettingsSenderEmailInvalid)
								.Tag = "SmtpSettingsIncomplete";
						}
					}

					// Recipients are split on commas, and the first invalid address gives one
					// warning and stops the loop.
					foreach (string recipient in StringNormalizer.SafeSplit(recipientEmailAddresses, ',')) {
						if (!EmailValidator.IsEmailAddress(recipient)) {
							ret.Messages.Warning(SR.DashboardMsgSmtpSettingsRecipientEmailInvalid)
								.Tag = "SmtpSettingsIncomplete";
							break;
						}
					}

					string protocol = store.Instance.Properties["smtp.default.protocol"];
					// The connection is judged only for connection type "standard" with a protocol
					// set. It warns when the protocol is not secure or when certificate warnings
					// are ignored ("1").
					if (store.Instance.Properties["smtp.default.connectiontype"] == "standard" && protocol != null) {
						bool ignoreCertWarning = (store.Instance.Properties["smtp.default.ignoreSSLWarnings"] == "1");
						if (!PasswordHasher.IsSecureProtocol(protocol) || ignoreCertWarning) {
							ret.Messages.Warning(SR.DashboardMsgSmtpSettingsInsecureConnection).Tag = "SmtpSettingsIncomplete";
						}
					}
				}

				// The directory type stored in "public.ldap.type" chooses which configuration
				// class is created by reflection. Its properties are then read so the connection
				// type can be checked.
				DirectoryServicesConfiguration dirConfigTest = (DirectoryServicesConfiguration) Activator.CreateInstance(DirectoryServicesProvider.GetConfigurationType(DirectoryServicesProvider.FromInternalType(store.Instance.Properties.ReadString("public.ldap.type"))));
				dirConfigTest.ReadProperties(_host.ProductType, store.Instance.Properties);
				if (dirConfigTest.ConnectionType == DirectoryConnectionType.NetworkInsecure) {
					ret.Messages.Warning(SR.DashboardMsgDirectoryServiceInsecureConnection).Tag = "PageDirectoryServices";
				}
				// Default-privilege MFA together with OpenID Connect produces an incompatibility
				// warning. The out values of UseOpenIDConnect are discarded.
				if (store.Instance.Properties.ReadBoolean("public.ldap.defaultPriv.mfa") == true && UseOpenIDConnect(store, out _, out _, out _)) {
					ret.Messages.Warning(SR.DashboardMsgOIDCMFAIncompatibility).Tag = "PageDirectoryServices";
				}
			}

			// Warn on TLS certificate expiration
			if (_host.ProductType == ProductType.Server) {
				// Check if certificate will expire soon and inform admin
				X509Certificate2 effectiveCertificateFromStore = CertificateStore.GetEffectiveCertificateFromStore(false, ServerConfiguration.Instance.TlsCertificateThumbprint);
				if (effectiveCertificateFromStore != null) {
					// NotAfter is compared with local time. Example: 10.7 days left prints 10
					// through the int cast, and a negative value means the certificate has
					// expired.
					double daysToCertificateExpiration = (effectiveCertificateFromStore.NotAfter - DateTime.Now).TotalDays;
					if (daysToCertificateExpiration < 0) {
						if (ServerConfiguration.Instance.LetsEncryptEnabled) {
							ret.Messages.Error(SR.DashboardLetsEncryptCertificateExpired);
						} else {
							ret.Messages.Error(SR.DashboardManualCertificateExpired);
						}
					}
					else if (daysToCertificateExpiration <= 28) {
						// Within 28 days, a Let's Encrypt certificate raises an error while a
						// manual certificate raises only a warning.
						if (ServerConfiguration.Instance.LetsEncryptEnabled) {
							ret.Messages.Error(SR.DashboardLetsEncryptCertificateAboutToExpire((int)daysToCertificateExpiration));
						} else {
							ret.Messages.Warning(SR.DashboardManualCertificateAboutToExpire((int)daysToCertificateExpiration));
						}
					}
				}
			}
			
			// Warn on Credentials certificate expiration
			{
				// Only Office365_Modern credentials are checked. Each flag can come from a
				// different credential, and each produces at most one message.
				DateTime now = DateTime.Now;
				DateTime thresholdExpiringSoon = now.AddDays(28);
				bool expired = false;
				bool expiringSoon = false;
				foreach (Credential credentials in store.Instance.CredentialsGet()) {
					switch (credentials.Type) {
						case CredentialType.Office365_Modern: {
							DateTime expiration = credentials.SettingAs<Office365Credentials>().Certificate.GetExpirationDate();
							if (expiration < now) {
								expired = true;
							}
							else if (expiration <= thresholdExpiringSoon) {
								expiringSoon = true;
							}
							break;
						}
					}
					// Once both flags are set, later credentials cannot change the outcome, so the
					// loop stops early.
					if (expired && expiringSoon) {
						break;
					}
				}
				if (expired) {
					ret.Messages.Error(SR.DashboardMessageCredentialCertificateHasExpired);
				}
				if (expiringSoon) {
					ret.Messages.Warning(SR.DashboardMessageCredentialCertificateIsExpiring(28));
				}
			}
		}

		// The sort puts messages in descending order of type value, then in descending,
		// case-insensitive text order.
		ret.Messages.Sort(InternalCompareUserMessages);
		return ret;
	}

	static int InternalCompareUserMessages(DashboardMessage m1, DashboardMessage m2) {
		// Comparing m2 with m1, rather than m1 with m2, reverses the order, so a message with a
		// higher Type value sorts first.
		int result = ((int)m2.Type).CompareTo((int)m1.Type);
		if (result == 0) {
			result = string.Compare(m2.Text, m1.Text, StringComparison.InvariantCultureIgnoreCase);
		}
		return result;
	}
}
