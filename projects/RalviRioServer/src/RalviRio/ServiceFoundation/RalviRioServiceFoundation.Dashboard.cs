/*
 * Assembles the administrator dashboard for one request. It checks read access first, then opens a
 * single archive storage instance for the whole call. File groups, indexes, jobs, profiles,
 * properties and credentials are read from that instance into a DashboardInformation with host,
 * service, archive, compliance and update figures. Each check that finds a problem appends a
 * DashboardMessage, often tagged with a dialog title string, and ujd.ProductType decides which
 * checks run at all. The file group, index and job lists are read once near the start and reused
 * by several later checks. CompareDashboardMessages orders the finished list just before it is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Identity.Client;
using RalviRio.Common;
using RalviRio.Common.Apis.PublicApi;
using RalviRio.Common.Interfaces;
using RalviRio.Common.ServiceFoundation;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Connectors;
using RalviRio.Core;
using RalviRio.Import;
using RalviRio.ProviderIntegration;
using RalviRio.Service;
using RalviRio.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#nullable disable
namespace RalviRio.ServiceFoundation;

public sealed partial class RalviRioServiceFoundation : IDisposable,
	IRalviRioServiceAdmin<ServiceUserPrivileges>, IRalviRioServiceAdminDirect
{
	/// <summary>
	/// Explicit interface implementation, so it is reachable only through an
	/// IRalviRioServiceAdmin&lt;ServiceUserPrivileges&gt; reference; requestTime is not read in the
	/// body.
	/// </summary>
	DashboardInformation IRalviRioServiceAdmin<ServiceUserPrivileges>.GetDashboardInformation(
		ServiceUserPrivileges userPrivileges, DateTime requestTime)
	{
		// The privilege check runs before storage is opened or anything is read.
		userPrivileges.Validate(IUserPrivilegesExtensions.IsReadAccessPrivilege);
		// Interface-typed view of the same object, used for the IsCloudArchiveAdmin tests further
		// down.
		IUserPrivileges privileges = userPrivileges;
		DashboardInformation temp = new DashboardInformation();
		// The using declaration keeps the storage instance alive until the method returns, so
		// every later lifetimeStorage.Instance call shares it.
		HostSystemInfo st = HostSystemInfo.Current;
		using LifetimeManagedInstance<Archive.ArchiveStorageInstance> lifetimeStorage
			= GetStorage(MSString.DashboardDialogTitle);
		// Must exist before the first Add, since every check below appends to it.
		temp.Messages = new DashboardMessageCollection();
		// When ujp is set, Server gets a tagged safe-mode message, ServiceProviderEdition an
		// untagged one, and other editions none.
		if (ujp)
		{
			switch (ujd.ProductType)
			{
				case
					ProductType.Server:
					temp.Messages.Add(DashboardTexts.DashboardMsgSafeModeActive, false).Tag = MSString.DashboardMsgSafeModeTag;
					break;
				case
					ProductType.ServiceProviderEdition:
					temp.Messages.Add(DashboardTexts.DashboardMsgSafeModeActive, false);
					break;
			}
		}
		FileGroupInfoList fileGroups = lifetimeStorage.Instance.FileGroupList(false);
		IndexInfoList indexes = lifetimeStorage.Instance.GetIndexes();
		// ToList materialises the jobs once, because they are enumerated twice: by the Cleanup
		// test and by the job result loop.
		List<Job> jobList = lifetimeStorage.Instance.GetJobList(null).ToList();
		// Refreshes compliance settings before uke.RetentionPolicies is read.
		RefreshComplianceSettings();
		RetentionPolicies rps = uke.RetentionPolicies;
		temp.ComplianceRetentionPoliciesCount = rps.Count;
		temp.ComplianceRetentionPoliciesEnabledCount = rps.Count(rp => rp.Enabled);
		temp.ComplianceRetentionPoliciesAutomaticDeletionCount = rps.Count(rp => rp.AutomaticDeletion);
		var rpCheckState = CheckRetentionPolicies(rps, fileGroups, indexes, false);
		// A rebuild notice is never shown to a cloud archive admin.
		if (rpCheckState.HasFlag(RPCheckState.IndexNeedsRebuild) && (!privileges.IsCloudArchiveAdmin))
		{
			// Picks the first policy whose scope includes Content; if none does, v is null and a
			// null name is passed to the format method.
			var v = rps.FirstOrDefault(rp => rp.Scope.HasFlag(RetentionPolicyScope.Content));
			temp.Messages
				.Add(DashboardTexts.DashboardMsgRetentionPoliciesIndexNeedsRebuildFormat(v?.Name), false)
				.Tag = MSString.RetentionPoliciesDialogTitle;
		}

		// Retention checks need at least one enabled policy and at least one file group; for
		// example, two enabled policies and zero file groups add nothing here.
		if (temp.ComplianceRetentionPoliciesEnabledCount > 0 && fileGroups.Count > 0)
		{
			// Applies to every non-ServiceProviderEdition user, and on ServiceProviderEdition only
			// to users who are not cloud archive admins.
			if ((ujd.ProductType != ProductType.ServiceProviderEdition) ||
			    !privileges.IsCloudArchiveAdmin)
			{
				// Warns when some policy deletes automatically but the job list contains no job of
				// type Cleanup.
				if (temp.ComplianceRetentionPoliciesAutomaticDeletionCount > 0 &&
				    !jobList.Any(job => job.JobType == ManagedJobType.Cleanup))
				{
					temp.Messages.Add(DashboardTexts.DashboardMsgRetentionPoliciesNoJob, false)
						.Tag = MSString.JobsDialogTitle;
				}
			}

			// Legal hold is reported with AddWarning rather than Add.
			if (uke.GlobalLegalHoldEnabled)
			{
				temp.Messages.AddWarning(DashboardTexts.DashboardMsgRetentionPoliciesLegalHold, false)
					.Tag = MSString.RetentionPoliciesDialogTitle;
			}

			// ServiceProviderEdition users who are not cloud archive admins get one generic
			// message instead of the per-flag details below.
			if (ujd.ProductType == ProductType.ServiceProviderEdition && !privileges.IsCloudArchiveAdmin)
			{
				// The switch matches the whole value, so only exactly Ok or exactly
				// IndexNeedsRebuild stay silent; IndexNeedsRebuild combined with StoreError
				// reaches default.
				switch (rpCheckState)
				{
					case RPCheckState.Ok:
					case RPCheckState.IndexNeedsRebuild:
						break;

					default:
						temp.Messages.Add(DashboardTexts.DashboardMsgRetentionPoliciesCloudCommon, false);
						break;
				}
			}
			else
			{
				// Each flag is masked on its own, so a state with StoreError and StoreNeedsUpgrade
				// both set yields two messages.
				if ((rpCheckState & RPCheckState.StoresDisabled) == RPCheckState.StoresDisabled)
				{
					temp.Messages.Add(DashboardTexts.DashboardMsgRetentionPoliciesStoresDisabled, false)
						.Tag = MSString.DashboardMsgRetentionPoliciesStoresTag;
				}

				if ((rpCheckState & RPCheckState.StoreError) == RPCheckState.StoreError)
				{
					temp.Messages.Add(DashboardTexts.DashboardMsgRetentionPoliciesStoresError, false)
						.Tag = MSString.DashboardMsgRetentionPoliciesStoresTag;
				}

				if ((rpCheckState & RPCheckState.StoreNeedsUpgrade) == RPCheckState.StoreNeedsUpgrade)
				{
					temp.Messages.Add(DashboardTexts.DashboardMsgRetentionPoliciesStoresNeedsUpgrade, false)
						.Tag = MSString.DashboardMsgRetentionPoliciesStoresTag;
				}

				if ((rpCheckState & RPCheckState.StoreWriteProtected) == RPCheckState.StoreWriteProtected)
				{
					temp.Messages.Add(DashboardTexts.DashboardMsgRetentionPoliciesStoresWriteProtected, false)
						.Tag = MSString.DashboardMsgRetentionPoliciesStoresTag;
				}

				// IndexNeedsUpdate is tagged with the search dialog, not the stores tag.
				if ((rpCheckState & RPCheckState.IndexNeedsUpdate) == RPCheckState.IndexNeedsUpdate)
				{
					temp.Messages.Add(DashboardTexts.DashboardMsgRetentionPoliciesIndexNeedsRebuild, false)
						.Tag = MSString.SearchDialogTitle;
				}
			}
		}

		// Host details are gathered only outside ServiceProviderEdition.
		temp.ServerInformationAvailable = ujd.ProductType != ProductType.ServiceProviderEdition;
		if (temp.ServerInformationAvailable)
		{
			temp.ServerName = Environment.MachineName;
			temp.ServerOperatingSystem = st.OperatingSystem + " (" + (MSEnv.Is64BitOperatingSystem
				? MSString.OperatingSystemBitness64Bit
				: MSString.OperatingSystemBitness32Bit) + ")";
			temp.ServerProcessor = st.Processor;
			temp.ServerTotalPhysicalMemory = st.TotalPhysicalMemory;
			List<V2.Drive> driveList = new List<V2.Drive>();
			// The empty catch lets a failed drive scan leave the dashboard intact; drives added
			// before the exception stay in driveList.
			try
			{
				string[] drives = Directory.GetLogicalDrives();
				foreach (string drive in drives)
				{
					// Keeps only removable and fixed drives whose free-space query succeeds; the
					// first out value is discarded, tt becomes TotalSize and tf TotalFreeSpace.
					DriveType driveType = (DriveType)NativeMethods.GetDriveType(drive);
					if ((driveType == DriveType.Removable || driveType == DriveType.Fixed) &&
					    NativeMethods.GetDiskFreeSpaceEx(drive, out _, out long tt, out long tf))
					{
						V2.Drive d = new V2.Drive();
						d.Name = String.Format(MSString.ServerDrivesFormat, drive);
						d.DriveLetter = drive;
						d.TotalFreeSpace = tf;
						d.TotalSize = tt;
						driveList.Add(d);
					}
				}
			}
			catch
			{
			}

			// With no qualifying drive, ServerDrives stays unassigned.
			if (driveList.Count > 0)
			{
				temp.ServerDrives = driveList.ToArray();
			}

			// On Server, warns only if the startup script has a non-blank line that does not start
			// with '#' after leading whitespace; a file of blank lines and "# note" lines adds
			// nothing.
			if (ujd.ProductType == ProductType.Server &&
			    File.Exists(Path.Combine(MSEnv.AppDir, MSConstants.RalvirioStartupScript)) &&
			    File.ReadAllLines(Path.Combine(MSEnv.AppDir, MSConstants.RalvirioStartupScript))
			        .Any(l => !string.IsNullOrWhiteSpace(l) && !l.TrimStart().StartsWith("#")))
			{
				// There's a custom startup script.
				temp.Messages.Add(DashboardTexts.DashboardStartupScriptWarning, false);
			}
		}

		temp.ServiceVersion = MSEnv.AppVersion;
		temp.ServiceBitness = MSEnv.Is64BitProcess ? MSString.Bitness64Bit : MSString.Bitness32Bit;
		temp.ServiceBuildDate = MSEnv.AppBuildDate;
		temp.ArchiveTotalMessageCount = lifetimeStorage.Instance.StatisticsNumberOfMessages;
		// Uses the same edition test as the host details.
		temp.ArchiveFileGroupInformationAvailable = ujd.ProductType != ProductType.ServiceProviderEdition;
		if (temp.ArchiveFileGroupInformationAvailable)
		{
			temp.ArchiveFileGroupCount = fileGroups.Count;
			// Find returns null when no file group is current, and the location then stays
			// unassigned.
			FileGroupInfo currentFileGroup = fileGroups.Find(fg => fg.IsCurrent);
			if (currentFileGroup != null)
			{
				temp.ArchiveCurrentFileGroupLocation = currentFileGroup.Name;
			}
		}

		// Second refresh; the compliance flags below are read after it.
		RefreshComplianceSettings();
		temp.ComplianceGlobalLegalHoldEnabled = uke.GlobalLegalHoldEnabled;
		temp.ComplianceAdminPreviewBlocked = uke.AdminPreviewBlocked;
		// The total counts only relevant event types, while the enabled figure is the raw length
		// of EnabledEventTypes.
		temp.ComplianceAuditEventTypesTotal = ComplianceAudit.GetAllEventTypes().Count(IsRelevantAuditEventType);
		temp.ComplianceAuditEventTypesEnabled = uke.EnabledEventTypes.Length;
		// True when at least one user returned by GetUsers is a cloud archive admin.
		temp.ComplianceArchiveAdminAccessEnabled =
			(lifetimeStorage.Instance.GetUsers(false, false).FindIndex(u => u.IsCloudArchiveAdmin) != -1);
		temp.CompliancePasswordPolicyEnabled = uke.PasswordPolicyEnabled;
		temp.ActivityLoggedOnUserCount = SessionManager.Instance.GetLoggedOnUserCount();
		temp.UserCount = lifetimeStorage.Instance.GetUsersCount();
		// Example: 11 users with admin access enabled on ServiceProviderEdition are reported as
		// 10.
		if (ujd.ProductType == ProductType.ServiceProviderEdition && temp.ComplianceArchiveAdminAccessEnabled)
		{
			// The Cloud Archive Admin itself must not be counted.
			temp.UserCount--;
		}

		// Only an Enabled value equal to true counts; any other value reports the update state as
		// Unknown.
		if (ujd.ProductType != ProductType.ServiceProviderEdition &&
		    lifetimeStorage.Instance.UpdateCheckSettings.Enabled == true)
		{
			UpdateStatusInfo us = lifetimeStorage.Instance.UpdateStatus;
			temp.UpdateAvailable = us.Available;
			temp.UpdateVersion = us.Version;
			temp.UpdateBuildDate = us.BuildDate;
			temp.UpdateDownloadUrl = us.DownloadUrl;
			temp.UpdateChangelogUrl = us.ChangelogUrl;
			temp.UpdateNoticesUrl = us.NoticesUrl;
			temp.UpdateWebsiteUrl = us.WebsiteUrl;
		}
		else
		{
			// states not available.
			temp.UpdateAvailable = TriStateBoolean.Unknown;
		}

		if (ujd.ProductType != ProductType.Server)
		{
			// States not available.
			temp.WebClientUpdateAvailable = TriStateBoolean.Unknown;
		}
		else
		{
			// Falls back to the service's own version when the web interface version is null.
			temp.WebClientCurrentVersion = GetWebInterfaceServiceVersion() ?? MSEnv.AppVersion;
			UpdateStatusInfo wcus = lifetimeStorage.Instance.UpdateStatusWebClient;
			temp.WebClientUpdateAvailable = wcus.Available;
			temp.WebClientUpdateVersion = wcus.Version;
			temp.WebClientUpdateBuildDate = wcus.BuildDate;
			temp.WebClientUpdateChangelogUrl = wcus.ChangelogUrl;
		}

		// Each flag records only whether at least one profile hit that outcome, so any number of
		// failures yields a single message per category.
		bool existingArchivingProfileFailed = false, existingArchivingProfileCancelled = false,
			existingArchivingProfileCompletedWithWarnings = false;
		bool existingExportProfileFailed = false, existingExportProfileCancelled = false,
			existingExportProfileCompletedWithWarnings = false;
		ProfileInfoList profiles = lifetimeStorage.Instance.GetProfiles(null, null, null);
		IRalviRioService remoteService =
			RemoteConnections.Create(this, userPrivileges.RemoteInfo, userPrivileges.Session.SessionID);
		ProfileContext profileContext = new ProfileContext(remoteService, ujq);
		// Wraps every profile, keeps those exposing IProfileMetaInformation, and warns once if any
		// has both RmtUsesStartTls and RmtUseSSL at 0 and an ImpFileType other than 'X'.
		if (profiles.Select(p => new ProfileWrapper(p, profileContext))
		    .OfType<IProfileMetaInformation>()
		    .Any(p => (p.RmtUsesStartTls == 0) && (p.RmtUseSSL == 0) && (p.ImpFileType != 'X')))
		{
			temp.Messages.Add(DashboardTexts.DashboardMsgProfilesInsecureOutboundConnection, false);
		}

		// States are requested only for profile types 'I', 'B' and 'E'; below, 'E' counts as
		// export and every other type as archiving.
		foreach (ProfileState ps in
		         lifetimeStorage.Instance.GetProfileStates(null, new char[] { 'I', 'B', 'E' }))
		{
			// Looks up the profile in the list loaded earlier, so a state whose profile is missing
			// from it is skipped.
			var profile = profiles.GetProfileById(ps.ProfileID, false);
			if (profile == null)
			{
				// Profile deleted in the meantime.
				continue;
			}

			// Result types not listed here leave every flag unchanged.
			switch (ps.LastResultType)
			{
				case ManagedWorkerResultType.Cancelled:
					if (profile.Type != 'E')
					{
						existingArchivingProfileCancelled = true;
					}
					else
					{
						existingExportProfileCancelled = true;
					}

					break;
				// These four outcomes all count as a failure.
				case ManagedWorkerResultType.ThreadAbort:
				case ManagedWorkerResultType.Disconnected:
				case ManagedWorkerResultType.Failed:
				case ManagedWorkerResultType.CompletedWithErrors:
					if (profile.Type != 'E')
					{
						existingArchivingProfileFailed = true;
					}
					else
					{
						existingExportProfileFailed = true;
					}

					break;
				case ManagedWorkerResultType.CompletedWithWarnings:
					if (profile.Type != 'E')
					{
						existingArchivingProfileCompletedWithWarnings = true;
					}
					else
					{
						existingExportProfileCompletedWithWarnings = true;
					}

					break;
			}
		}

		// Failures are added as critical; cancellations and warnings use plain Add.
		if (existingArchivingProfileFailed)
		{
			temp.Messages.AddCritical(DashboardTexts.DashboardMsgArchivingProfilesFailed, false).Tag =
				MSString.DashboardTitleArchivingProfiles;
		}

		if (existingArchivingProfileCancelled)
		{
			temp.Messages.Add(DashboardTexts.DashboardMsgArchivingProfilesCancelled, false).Tag =
				MSString.DashboardTitleArchivingProfiles;
		}

		if (existingArchivingProfileCompletedWithWarnings)
		{
			temp.Messages.Add(DashboardTexts.DashboardMsgArchivingProfilesCompletedWithWarnings, false)
				.Tag = MSString.DashboardTitleArchivingProfiles;
		}

		if (existingExportProfileFailed)
		{
			temp.Messages.AddCritical(DashboardTexts.DashboardMsgExportProfilesFailed, false).Tag =
				MSString.DashboardTitleExportProfiles;
		}

		if (existingExportProfileCancelled)
		{
			temp.Messages.Add(DashboardTexts.DashboardMsgExportProfilesCancelled, false).Tag =
				MSString.DashboardTitleExportProfiles;
		}

		if (existingExportProfileCompletedWithWarnings)
		{
			temp.Messages.Add(DashboardTexts.DashboardMsgExportProfilesCompletedWithWarnings, false)
				.Tag = MSString.DashboardTitleExportProfiles;
		}

		// On Server, warns when ujv is more than seven days before now, unless the ignore property
		// is true; a missing property counts as false, so the warning shows.
		if (ujd.ProductType == ProductType.Server &&
		    ujv < DateTime.UtcNow.AddDays(-7) &&
		    !lifetimeStorage.Instance.Properties
			    .GetBoolean(MSProperty.IgnoreBackupNotDetectedWarningName).GetValueOrDefault(false))
		{
			temp.Messages.Add(DashboardTexts.DashboardMsgBackupNotDetectedWarning, false).Tag =
				MSString.DashboardMsgBackupNotDetectedTag;
		}

		bool existingJobCancelled = false, existingJobFailed = false, existingJobCompletedWithWarnings = false;
		// Jobs are classified with the same result grouping as profiles.
		foreach (Job job in jobList)
		{
			switch (job.LastResultType)
			{
				case ManagedWorkerResultType.Cancelled:
					existingJobCancelled = true;
					break;
				case ManagedWorkerResultType.ThreadAbort:
				case ManagedWorkerResultType.Disconnected:
				case ManagedWorkerResultType.Failed:
				case ManagedWorkerResultType.CompletedWithErrors:
					existingJobFailed = true;
					break;
				case ManagedWorkerResultType.CompletedWithWarnings:
					existingJobCompletedWithWarnings = true;
					break;
			}
		}

		if (existingJobFailed)
		{
			temp.Messages.AddCritical(DashboardTexts.DashboardMsgJobFailed, false).Tag = MSString.JobsDialogTitle;
		}

		if (existingJobCancelled)
		{
			temp.Messages.Add(DashboardTexts.DashboardMsgJobCancelled, false).Tag = MSString.JobsDialogTitle;
		}

		if (existingJobCompletedWithWarnings)
		{
			temp.Messages.Add(DashboardTexts.DashboardMsgJobCompletedWithWarnings, false).Tag =
				MSString.JobsDialogTitle;
		}

		if (ujd.ProductType != ProductType.ServiceProviderEdition)
		{
			// Exactly one unopenable group uses the singular text; two or more pass the count to
			// the plural text.
			int badCount = fileGroups.FindAll(fg => fg.ParseResult == FileGroupParseResult.CouldNotBeOpened).Count;
			if (badCount > 0)
			{
				temp.Messages.AddCritical(badCount > 1
					? DashboardTexts.DashboardMsgFileGroupOpenFailedPlural(badCount)
					: DashboardTexts.DashboardMsgFileGroupOpenFailedSingular, false).Tag = MSString.FileGroupsDialogTitle;
			}

			// AreIndexesReady returning false adds a critical message under the file groups tag.
			if (!lifetimeStorage.Instance.AreIndexesReady())
			{
				temp.Messages.AddCritical(DashboardTexts.DashboardMsgNotAllFileGroupsReady, false).Tag =
					MSString.FileGroupsDialogTitle;
			}
		}

		if (ujd.ProductType != ProductType.ServiceProviderEdition)
		{
			// Counted the same way as open failures: one gives the singular text, more give the
			// plural with the count.
			int upgradeNeededCount =
				fileGroups.FindAll(fg => fg.ParseResult == FileGroupParseResult.UpgradeNeeded).Count;
			if (upgradeNeededCount > 0)
			{
				temp.Messages.Add(upgradeNeededCount > 1
						? DashboardTexts.DashboardMsgFileGroupUpgradeNeededPlural(upgradeNeededCount)
						: DashboardTexts.DashboardMsgFileGroupUpgradeNeededSingular, false)
					.Tag = MSString.FilegroupFinalUpgradeDialogTitle;
			}
		}

		if (ujd.ProductType == ProductType.Server)
		{
			// Each of the three auto-create properties is validated only when it is non-empty.
			string autoCreateStoreRetention =
				lifetimeStorage.Instance.Properties.GetValue(MSProperty.AutoCreateStoreRetentionPeriodName);
			string autoCreateStore7zLzma2CompressionPreset =
				lifetimeStorage.Instance.Properties.GetValue(MSProperty.AutoCreateStore7zLzma2CompressionPresetName);
			string autoCreateStorePdfARasterDpi =
				lifetimeStorage.Instance.Properties.GetValue(MSProperty.AutoCreateStorePdfARasterDpiName);
			// && binds tighter than ||, so one invalid non-empty value is enough; for example, an
			// empty retention with an invalid DPI still adds the critical message.
			if (!string.IsNullOrEmpty(autoCreateStoreRetention) &&
			    !PropertyValueValidator.IsValid(autoCreateStoreRetention, true) ||
			    !string.IsNullOrEmpty(autoCreateStore7zLzma2CompressionPreset) &&
			    !PropertyValueValidator.IsValid(autoCreateStore7zLzma2CompressionPreset, true) ||
			    !string.IsNullOrEmpty(autoCreateStorePdfARasterDpi) &&
			    !PropertyValueValidator.IsValid(autoCreateStorePdfARasterDpi, true))
			{
				temp.Messages.AddCritical(DashboardTexts.DashboardMsgAutoCreateStoreSettingsInvalid, false)
					.Tag = MSString.DashboardMshAutoCreateStoreTitle;
			}

			string pdfASupport =
				lifetimeStorage.Instance.Properties.GetValue(MSProperty.AutoCreateStorePdfASupportName);
			string validationResult =
				lifetimeStorage.Instance.Properties.GetValue(MSProperty.AutoCreateStoreValidationResultName);
			// Enabled PDF/A support is reported as a deprecated setting.
			if (pdfASupport == MSConstants.PdfASupportEnabledValue)
			{
				temp.Messages.Add(DashboardTexts.DashboardMshAutoCreateStoreDeprecatedSettings, false)
					.Tag = MSString.DashboardMshAutoCreateStoreDeprecatedSettingsTitle;
			}

			// A stored validation result equal to MSString.One adds a critical auto-create
			// failure.
			if (validationResult == MSString.One)
			{
				temp.Messages.AddCritical(DashboardTexts.DashboardMshAutoCreateStoreFailed, false)
					.Tag = MSString.DashboardMshAutoCreateStoreTitle;
			}
		}

		if (ujd.ProductType != ProductType.ServiceProviderEdition)
		{
			// Any index whose LuceneIndexVersion differs from MSConstants.LuceneIndexVersion needs
			// a rebuild; one gives the singular text, more the plural with the count.
			int indexVersionMismatchCount =
				indexes.FindAll(ix => ix.LuceneIndexVersion != MSConstants.LuceneIndexVersion).Count;
			if (indexVersionMismatchCount > 0)
			{
				temp.Messages.AddCritical(indexVersionMismatchCount > 1
					? DashboardTexts.DashboardMsgSearchIndexRebuildNeededPlural(indexVersionMismatchCount)
					: DashboardTexts.DashboardMsgSearchIndexRebuildNeededSingular, false).Tag = MSString.SearchDialogTitle;
			}
		}

		// Support expiry is checked only for a valid license with a non-null expiry date.
		ILicenseInfo li = LicenseInfo;
		if (li.IsValid)
		{
			if (li.SupportExpiryDate != null)
			{
				// Compares whole days, so an expiry of today is not yet expired; an expiry 29 days
				// away gives the expires-soon warning and one 30 days away gives none.
				if (((DateTime)li.SupportExpiryDate).Date < DateTime.UtcNow.Date)
				{
					temp.Messages.Add(DashboardTexts.DashboardMsgSupportExpired(((DateTime)li.SupportExpiryDate).ToShortDateString()),
						false).Tag = MSString.DashboardMsgSupportExpiredTag;
				}
				else if (((DateTime)li.SupportExpiryDate).Date <
				         DateTime.UtcNow.Date.AddDays(30))
				{
					temp.Messages.AddWarning(DashboardTexts.DashboardMsgSupportExpiresSoon(((DateTime)li.SupportExpiryDate)
							.ToShortDateString()), false)
						.Tag = MSString.DashboardMsgSupportExpiresSoonTag;
				}
			}
		}

		// Warns when the attachment exclude property is missing, empty or whitespace.
		if (String.IsNullOrWhiteSpace(
		        lifetimeStorage.Instance.Properties.GetValue(
			        MSProperty.ArchiveSearchIndexEncodeAllAttachmentsExcludeLicenseName)))
		{
			temp.Messages.AddWarning(DashboardTexts.DashboardMsgSearchIndexAttachmentFilterMissing, false)
				.Tag = MSString.AttachmentFilterConfigurationTitle;
		}

		// Home skips the SMTP and directory service checks.
		if (ujd.ProductType != ProductType.Home)
		{
			string outboundProfileDefined = lifetimeStorage.Instance.Properties[MSProperty.SmtpProfileDefinedName];
			string autoSendSenderEmail = lifetimeStorage.Instance.Properties[MSProperty.SmtpAutoSendSenderEmailName];
			string autoSendRecipientsEmail =
				lifetimeStorage.Instance.Properties[MSProperty.SmtpAutoSendRecipientsEmailName];
			// If any of the three SMTP values is empty, only the incomplete warning is added and
			// the address checks are skipped.
			if (string.IsNullOrEmpty(outboundProfileDefined) ||
			    String.IsNullOrEmpty(autoSendSenderEmail) || string.IsNullOrEmpty(autoSendRecipientsEmail))
			{
				temp.Messages.AddWarning(DashboardTexts.DashboardMsgSmtpSettingsIncomplete, false)
					.Tag = MSString.SmtpDialogTitle;
			}
			else
			{
				if (!autoSendSenderEmail.IsValidEmailAddress())
				{
					temp.Messages.Add(DashboardTexts.DashboardMsgSmtpSettingsSenderEmailInvalid, false)
						.Tag = MSString.SmtpDialogTitle;
				}

				// Recipients are split on commas, and the loop stops at the first invalid address,
				// so at most one recipient message is added.
				foreach (string rc in StringListHelper.Split(autoSendRecipientsEmail, ','))
				{
					if (!rc.IsValidEmailAddress())
					{
						temp.Messages.Add(DashboardTexts.DashboardMsgSmtpSettingsRecipientEmailInvalid, false)
							.Tag = MSString.SmtpDialogTitle;
						break;
					}
				}

				string securityProtocol = lifetimeStorage.Instance.Properties[MSProperty.SmtpSecurityProtocolName];
				// When the security protocol property is absent, no connection warning is
				// considered.
				if (securityProtocol != null)
				{
					bool useSsl = lifetimeStorage.Instance.Properties[MSProperty.SmtpEnableSslName] ==
					              MSConstants.YesString;
					if (!securityProtocol.IsSecureSecurityProtocol() || !useSsl)
					{
						temp.Messages.Add(DashboardTexts.DashboardMsgSmtpSettingsInsecureConnection, false)
							.Tag = MSString.SmtpDialogTitle;
					}
				}
			}

			// The directory service type comes from the AuthenticationMethod property and is
			// created by reflection; InitializeProperties must run before ConnectionType is read.
			BaseDirectoryService ads = (BaseDirectoryService)Activator.CreateInstance(DirectoryServiceTypes
				.GetServiceType(DirectoryServiceTypes.Parse(
					lifetimeStorage.Instance.Properties.GetValue(MSProperty.AuthenticationMethodName))));
			ads.InitializeProperties(ujd.ProductType, lifetimeStorage.Instance.Properties);
			if (ads.ConnectionType == ConnectionType.Unencrypted)
			{
				temp.Messages.Add(DashboardTexts.DashboardMsgDirectoryServiceInsecureConnection, false)
					.Tag = MSString.DashboardMsgDirectoryServiceConnectionTitle;
			}

			// Only a GoogleAppsDirectoryService whose AuthenticationProtocol equals
			// MSString.Obsolete gets the deprecation message.
			if (ads is GoogleAppsDirectoryService gads && gads.AuthenticationProtocol == MSString.Obsolete)
			{
				temp.Messages.Add(DashboardTexts.DashboardMsgGoogleAppsDeprecatedAuthenticationMethod, false)
					.Tag = MSString.DashboardMsgDirectoryServiceConnectionTitle;
			}
		}

		if (ujd.ProductType == ProductType.Server)
		{
			// Looks up the certificate by the configured thumbprint; when none is found, no
			// certificate message is added.
			X509Certificate2 tlsCert =
				CertificateTools.GetMatchingCertificateFromStore(false, ServerSettings.Instance.TlsCertificateThumbprint);
			if (tlsCert != null)
			{
				// A negative value means expired; the int casts below truncate, so 5.7 days is
				// shown as 5.
				double tlsCertExpiryDays = (tlsCert.NotAfter - DateTime.Now).TotalDays;
				if (tlsCertExpiryDays < 0)
				{
					// With LetsEncryptEnabled, both the expired and the expiring case are
					// critical; for a manual certificate only the expired case is critical.
					if (ServerSettings.Instance.LetsEncryptEnabled)
					{
						temp.Messages.AddCritical(DashboardTexts.DashboardLetsEncryptCertificateExpired, false);
					}
					else
					{
						temp.Messages.AddCritical(DashboardTexts.DashboardManualCertificateExpired, false);
					}
				}
				else if (tlsCertExpiryDays <= 28)
				{
					if (ServerSettings.Instance.LetsEncryptEnabled)
					{
						temp.Messages.AddCritical(DashboardTexts.DashboardLetsEncryptCertificateExpiresWithin30Days(
							(int)tlsCertExpiryDays), false);
					}
					else
					{
						temp.Messages.Add(
							DashboardTexts.DashboardManualCertificateExpiresWithin30Days((int)tlsCertExpiryDays), false);
					}
				}
			}
		}

		// Credential certificates expiring within 28 days of now count as expiring soon, and
		// already-expired ones count as expired.
		bool credsExpired = false, credsExpiringSoon = false;
		DateTime now = DateTime.Now;
		DateTime relevancyPeriodStart = now.AddDays(28);
		foreach (CredentialInfo info in lifetimeStorage.Instance.GetCredentials())
		{
			// Only Office365_Modern credentials are examined; all other types are passed over.
			switch (info.Type)
			{
				case CredentialType.Office365_Modern:
					DateTime expireDate = info.As<Office365_ModernCredential>().Certificate.GetExpirationDate();
					if (expireDate < now)
					{
						credsExpired = true;
					}
					else if (expireDate <= relevancyPeriodStart)
					{
						credsExpiringSoon = true;
					}

					break;
			}

			// Once both flags are set, further credentials cannot change the outcome, so the loop
			// stops early.
			if (credsExpiringSoon && credsExpired)
			{
				break;
			}
		}

		if (credsExpired)
		{
			temp.Messages.AddCritical(DashboardTexts.DashboardMessageCredentialCertificateHasExpired, false);
		}

		if (credsExpiringSoon)
		{
			// The day count passed is the fixed 28-day window, not the days left on any
			// certificate.
			temp.Messages.Add(
				DashboardTexts.DashboardMessageCredentialCertificateHasExpiresWithin30Days(28), false);
		}

		// Sorted last, so every message added above takes part.
		temp.Messages.Sort(CompareDashboardMessages);
		return temp;
	}

	/// <summary>
	/// Sorts by descending Type, then by descending case-insensitive invariant text; for two
	/// messages of equal Type, "beta" comes before "Alpha".
	/// </summary>
	private static int CompareDashboardMessages(DashboardMessage a, DashboardMessage b)
	{
		int result = b.Type.CompareTo(a.Type);
		if (result == 0)
		{
			result = String.Compare(b.Text, a.Text, StringComparison.InvariantCultureIgnoreCase);
		}

		return result;
	}
}
