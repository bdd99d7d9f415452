/*
 * Generate turns worker results, managed workers, server information and licence data into
 * captioned sections of label and value entries. It renders those sections through the table
 * helpers into one HTML string kept in statusReport, and Save then sends that string with PNG
 * attachments. Save does nothing until Generate has run, because statusReport stays null until
 * then. MessageTable records every status icon it emits in embeddedImageUsage, which Generate
 * clears at the start and Save reads to decide which images to attach. The product edition selects
 * the caption, the header, the footer, the licence rows and whether the header image is attached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Security;

namespace RalviRio.ServiceFoundation
{
	/// <summary>
	/// Each Generate call overwrites the instance state (image usage, website URL and report
	/// string), so Save always sends the output of the most recent Generate on the same instance.
	/// </summary>
	public sealed class StatusReport
	{
		#region Types

		/// <summary>
		/// None renders with no status class. In job tables Info shows as succeeded, Error as
		/// failed, Warning as warning and None as cancelled. In message tables each level except
		/// None also selects an icon.
		/// </summary>
		internal enum EntryStatusLevel
		{
			None = 0,
			Error = 1,
			Warning = 2,
			Info = 3
		}

		/// <summary>
		/// One table row whose Data cells are HTML-encoded on construction. Anything appended to
		/// Data afterwards, as GetSectionArchive does, goes into the HTML as raw markup. Result
		/// starts as None unless a caller sets it.
		/// </summary>
		private sealed class StatusEntry
		{
			public EntryStatusLevel Result;
			public List<string> Data = new List<string>();

			public StatusEntry(params string[] data)
			{
				// Cells keep parameter order, which the renderers rely on: AdvancedTable reads
				// index 0 as the label and 1 as the value, and SimpleTable pairs index i with
				// JobHeader[i].
				foreach (string s in data)
					Data.Add(HtmlEncode(s));
			}
		}

		/// <summary>
		/// Caption is inserted into the HTML unencoded by every table helper, unlike entry data.
		/// </summary>
		private sealed class StatusSection
		{
			public string Caption;
			public List<StatusEntry> Entries = new List<StatusEntry>();

			public StatusSection(string caption)
			{
				Caption = caption;
			}

			/// <summary>
			/// Returns the new entry so callers can set its Result in the same statement.
			/// </summary>
			public StatusEntry AddEntry(params string[] data)
			{
				StatusEntry entry = new StatusEntry(data);
				Entries.Add(entry);
				return entry;
			}
		}

		/// <summary>
		/// Per-job aggregate holding counts by outcome, plus the start time, completion time and
		/// status of the run that completed last. Cancelled also counts runs that completed with
		/// warnings (see AddJobStatistics), and the job table shows it under the Warning column.
		/// </summary>
		internal sealed class JobStatistics
		{
			public int Successful;
			public int Cancelled;
			public int Failed;
			public DateTime LastStart;
			public DateTime LastComplete;
			public EntryStatusLevel Status;
			public string Name;
		}

		/// <summary>
		/// The lowercased Orientation name becomes a CSS class suffix; for example, Right gives
		/// "align-right", which both document headers define.
		/// </summary>
		private struct DataTableHeader
		{
			public enum TextOrientation
			{
				Left,
				Center,
				Right
			}

			public string Caption;
			public int WidthPercent;
			public TextOrientation Orientation;

			public DataTableHeader(string caption, int widthPercent, TextOrientation orientation)
			{
				Caption = caption;
				WidthPercent = widthPercent;
				Orientation = orientation;
			}
		}

		#endregion
		#region Fields

		/// <summary>
		/// Keys are the strings the HTML references after "cid:" and that Save passes along with
		/// each PNG. A key missing here would make Save throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<string, Bitmap> EmbeddedImages = new Dictionary<string, Bitmap>
		{
			{ "ZaldeLio-RalviRioHeaderSmall", CompanyResources.RalviRioHeaderSmall },
			{ "Icon-Warning16", FormResources.Warning16 },
			{ "Icon-Info16", FormResources.Info16 },
			{ "Icon-Error16", FormResources.Error16 }
		};

		/// <summary>
		/// Column order matches the five cells written by JobsToJobStatuses, followed by the result
		/// cell that SimpleTable appends using the last header's alignment. The widths sum to 100
		/// (40+10+10+10+19+11).
		/// </summary>
		private static readonly List<DataTableHeader> JobHeader = new List<DataTableHeader>
		{
			new DataTableHeader(ServiceFoundationResources.StatusReportTableName, 40, DataTableHeader.TextOrientation.Left),
			new DataTableHeader(ServiceFoundationResources.StatusReportTableSuccessful, 10, DataTableHeader.TextOrientation.Right),
			new DataTableHeader(ServiceFoundationResources.StatusReportTableWarning, 10, DataTableHeader.TextOrientation.Right),
			new DataTableHeader(ServiceFoundationResources.StatusReportTableFailed, 10, DataTableHeader.TextOrientation.Right),
			new DataTableHeader(ServiceFoundationResources.StatusReportTableLastExecution, 19, DataTableHeader.TextOrientation.Left),
			new DataTableHeader(ServiceFoundationResources.StatusReportTableLastResult, 11, DataTableHeader.TextOrientation.Center)
		};

		/// <summary>
		/// Used as a set of icon keys emitted by MessageTable; the value is always true. Save
		/// creates one attachment per key.
		/// </summary>
		private Dictionary<string, bool> embeddedImageUsage = new Dictionary<string, bool>();
		/// <summary>
		/// Set by Generate and read later by GetSectionArchive for the help link and by SimpleTable
		/// for the header arrow link.
		/// </summary>
		private string websiteURL = String.Empty;
		/// <summary>
		/// Null until the first Generate; while it is null, Save sends nothing.
		/// </summary>
		private string statusReport;

		#endregion
		#region Properties

		public string Caption
		{
			// In the service provider edition this is a fixed resource caption. Other editions
			// join the edition name and the caption resource with a single space character.
			get { return ProductVariant.Edition == ProductType.ServiceProviderEdition ? ServiceFoundationResources.StatusReportCaptionCloud : ProductVariant.GetEditionName(false) + '\x0020' + ServiceFoundationResources.StatusReportCaption; }
		}

		#endregion
		#region Methods

		/// <summary>
		/// Builds the whole document in a fixed order: the licence and environment cards side by
		/// side, then messages, then the archive and compliance cards side by side, then the
		/// archiving, export and job tables. The messages section and each job table are left out
		/// entirely when they have no rows.
		/// </summary>
		public void Generate(string websiteUrl, ServerInformationCollection serverInformationCollection, MSLicenseV3 msLicenseV3, WorkerResultInfoCollection workerResultInfoCollection, ManagedWorkerCollection managedWorkerCollection, TimeZoneInfo timeZoneInfo, int? licensedArchives)
		{
			Dictionary<long, JobStatistics> archivingStatistics, exportStatistics;
			Dictionary<long, JobStatistics> jobs;
			StringBuilder sb = new StringBuilder();

			// Without this, icons recorded by an earlier Generate would still be attached by Save
			// even if the new report does not use them.
			embeddedImageUsage.Clear();

			// Has to be stored before GetSectionArchive and SimpleTable run, because they read the
			// field rather than the parameter.
			websiteURL = websiteUrl;

			// The returned total feeds the "newly archived" entry of the archive section.
			long itemsArchived = AggregateJobs(workerResultInfoCollection, timeZoneInfo, out archivingStatistics, out exportStatistics);
			ManagedWorkersToJobInfos(managedWorkerCollection, timeZoneInfo, out jobs);

			sb.Append(GetDocumentHeader());
			StatusSection sectionLicense = GetSectionLicense(serverInformationCollection, msLicenseV3, licensedArchives);
			StatusSection sectionEnvironment = GetSectionEnvironment(serverInformationCollection);
			sb.Append(AdvancedTable(sectionLicense, sectionEnvironment));
			StatusSection sectionMessages = GetSectionMessages(serverInformationCollection);
			if (sectionMessages.Entries.Count > 0)
				sb.Append(MessageTable(sectionMessages));
			StatusSection sectionArchive = GetSectionArchive(serverInformationCollection, itemsArchived);
			StatusSection sectionCompliance = GetSectionCompliance(serverInformationCollection);
			sb.Append(AdvancedTable(sectionArchive, sectionCompliance));
			if (archivingStatistics.Count > 0)
			{
				StatusSection jobSection = new StatusSection(ServiceFoundationResources.StatusReportItemCaptionArchivingStatistics);
				JobsToJobStatuses(jobSection, archivingStatistics);
				sb.Append(SimpleTable(jobSection));
			}
			if (exportStatistics.Count > 0)
			{
				StatusSection jobSection = new StatusSection(ServiceFoundationResources.StatusReportItemCaptionExportStatistics);
				JobsToJobStatuses(jobSection, exportStatistics);
				sb.Append(SimpleTable(jobSection));
			}
			if (jobs.Count > 0)
			{
				StatusSection jobSection = new StatusSection(ServiceFoundationResources.StatusReportItemCaptionJobs);
				JobsToJobStatuses(jobSection, jobs);
				StringBuilder sbDescription = new StringBuilder();
				sbDescription.AppendFormat("<strong>{0}</strong><br />", ServiceFoundationResources.StatusReportJobsNoticeHeader);
				// The breadcrumb is raw markup, and SimpleTable inserts the description unencoded,
				// so resource text reaches the HTML as written.
				string html = $"{ServiceFoundationResources.NodeAdminToolsFolder} &rarr {ServiceFoundationResources.NodeManagementShellFolder} > {ServiceFoundationResources.NodeJobResults}";
				sbDescription.Append(ServiceFoundationResources.StatusReportJobsNotice(html));
				sb.Append(SimpleTable(jobSection, sbDescription.ToString()));
			}
			sb.Append(GetDocumentFooter());

			statusReport = sb.ToString();
		}

		/// <summary>
		/// Treats both stored times as UTC and overwrites them, so calling this twice on the same
		/// object would shift the times twice. ConvertTimeFromUtc throws ArgumentException for a
		/// value whose Kind is Local.
		/// </summary>
		private static void AdjustToTimeZone(JobStatistics js, TimeZoneInfo timeZoneInfo)
		{
			js.LastStart = TimeZoneInfo.ConvertTimeFromUtc(js.LastStart, timeZoneInfo);
			js.LastComplete = TimeZoneInfo.ConvertTimeFromUtc(js.LastComplete, timeZoneInfo);
		}

		/// <summary>
		/// Groups worker results by profile ID. Types 'B' and 'I' go to the archiving statistics,
		/// 'E' goes to the export statistics, and every other type adds to the item total but
		/// produces no row. Times are converted only after all results are merged.
		/// </summary>
		private static long AggregateJobs(WorkerResultInfoCollection workerResultInfoCollection, TimeZoneInfo timeZoneInfo, out Dictionary<long, JobStatistics> archivingStatistics, out Dictionary<long, JobStatistics> exportStatistics)
		{
			archivingStatistics = new Dictionary<long, JobStatistics>();
			exportStatistics = new Dictionary<long, JobStatistics>();
			long itemsArchived = 0;
			// Results without a profile ID each get their own key counting down from -1; for
			// example, three such results become -1, -2 and -3, so each one forms a separate row.
			int pseudoIdCounter = -1;
			foreach (WorkerResultInfo wri in workerResultInfoCollection)
			{
				long id = wri.ProfileID ?? pseudoIdCounter--;
				// Added before the type switch, so results of every type, including those skipped
				// below, count towards the archived total.
				itemsArchived += wri.ItemsArchived;
				Dictionary<long, JobStatistics> jobs;
				switch (wri.Type)
				{
					case 'B':
					case 'I':
						jobs = archivingStatistics;
						break;
					case 'E':
						jobs = exportStatistics;
						break;
					default:
						continue;
				}
				// Every run adds to the counts, but status and times follow only the run with the
				// latest completion time. Example: Failed completing at 10:00, then Succeeded
				// completing at 09:00, gives Failed=1, Successful=1 and status Error. Because the
				// comparison is strict, a tie keeps the run seen first.
				if (jobs.ContainsKey(id))
				{
					bool newlyCompleted = wri.CompleteTime > jobs[id].LastComplete;
					AddJobStatistics(jobs[id], wri.Result);
					if (newlyCompleted)
					{
						jobs[id].Status = WorkerResultInfoTypeToJobStatusType(wri.Result);
						jobs[id].LastComplete = wri.CompleteTime;
						jobs[id].LastStart = wri.StartTime;
					}
				}
				else
				{
					JobStatistics js = new JobStatistics();
					js.Status = WorkerResultInfoTypeToJobStatusType(wri.Result);
					js.LastComplete = wri.CompleteTime;
					js.LastStart = wri.StartTime;
					// The row name comes from the first result seen for this ID; later results
					// never change it.
					js.Name = wri.ProfileNameForDisplay;
					AddJobStatistics(js, wri.Result);
					jobs.Add(id, js);
				}
			}
			// Runs after aggregation so the comparisons above work on the raw UTC values. Each
			// statistics object is converted exactly once.
			foreach (KeyValuePair<long, JobStatistics> i in archivingStatistics.Concat(exportStatistics))
				AdjustToTimeZone(i.Value, timeZoneInfo);
			return itemsArchived;
		}

		/// <summary>
		/// Applies the same latest-completion rule as AggregateJobs, keyed by JobID, but counts
		/// only two outcomes. Failed adds to Failed; every other result adds to Successful, so
		/// Cancelled stays 0. Status still uses the full mapping, so a job whose last worker was
		/// cancelled shows Successful=1 with status Warning.
		/// </summary>
		private static void ManagedWorkersToJobInfos(ManagedWorkerCollection managedWorkers, TimeZoneInfo timeZoneInfo, out Dictionary<long, JobStatistics> jobs)
		{
			jobs = new Dictionary<long, JobStatistics>();
			foreach (ManagedWorker li in managedWorkers)
			{
				// A worker with no job name is skipped as well, since the name is the row label.
				if (li.CompleteDateTime == null || li.JobName == null)
					continue; // Ignore in-flight workers.
				if (jobs.ContainsKey(li.JobID))
				{
					bool newlyCompleted = li.CompleteDateTime.Value > jobs[li.JobID].LastComplete;
					switch (li.Result)
					{
						case ManagedWorkerResultType.Failed:
							jobs[li.JobID].Failed++;
							break;
						default:
							jobs[li.JobID].Successful++;
							break;
					}
					if (newlyCompleted)
					{
						jobs[li.JobID].Status = WorkerResultInfoTypeToJobStatusType(li.Result);
						jobs[li.JobID].LastComplete = li.CompleteDateTime.Value;
						jobs[li.JobID].LastStart = li.StartDateTime;
					}
				}
				else
				{
					JobStatistics js = new JobStatistics();
					js.Status = WorkerResultInfoTypeToJobStatusType(li.Result);
					js.LastComplete = li.CompleteDateTime.Value;
					js.LastStart = li.StartDateTime;
					js.Name = li.JobName;
					switch (li.Result)
					{
						case ManagedWorkerResultType.Failed:
							js.Failed = 1;
							break;
						default:
							js.Successful = 1;
							break;
					}
					jobs.Add(li.JobID, js);
				}
			}
			// Converted once per job, after all completion comparisons are done in UTC.
			foreach (KeyValuePair<long, JobStatistics> i in jobs)
				AdjustToTimeZone(i.Value, timeZoneInfo);
		}

		/// <summary>
		/// In the service provider edition the section contains at most the licensed archive count,
		/// and it stays empty when that count is null. In other editions a null licence produces a
		/// single Error entry instead of the detail rows.
		/// </summary>
		private static StatusSection GetSectionLicense(ServerInformationCollection serverCol, MSLicenseV3 msLicenseV3, int? licensedArchives)
		{
			StatusSection sectionLicense = new StatusSection(ServiceFoundationResources.StatusReportItemCaptionLicense);
			if (ProductVariant.Edition == ProductType.ServiceProviderEdition)
			{
				if (licensedArchives != null)
				{
					sectionLicense.AddEntry(ServiceFoundationResources.LicenseArchivesDesc, ServiceFoundationResources.ArchivesLean(licensedArchives.Value));
				}
			}
			else
			{
				if (msLicenseV3 != null)
				{
					sectionLicense.AddEntry(ServiceFoundationResources.LicenseLicensedToDesc, msLicenseV3.CustomerName + (msLicenseV3.IsLimitedTrial == true ? $"\x0020{ServiceFoundationResources.LicenseLicensedToTrial}" : string.Empty));
					if (msLicenseV3.ValidTo != null)
					{
						// Remaining days are rounded up: 0.2 days left gives 1, and 0.5 days past
						// gives 0, since Math.Ceiling(-0.5) is -0 and the cast yields 0. The entry
						// becomes a Warning when the result is at or below
						// Constants.SubscriptionValidDaysLeftCritical.
						TimeSpan ts = msLicenseV3.ValidTo.Value - DateTime.Now;
						int days = (int)Math.Ceiling(ts.TotalDays);
						StatusEntry subscriptionValidDaysLeft = sectionLicense.AddEntry(ServiceFoundationResources.LicenseLicenseExpiryDateDesc, String.Format(ServiceFoundationResources.LicenseLicenseExpiryDate, msLicenseV3.ValidTo.Value.ToShortDateString(), days));
						if (days <= Constants.SubscriptionValidDaysLeftCritical)
							subscriptionValidDaysLeft.Result = EntryStatusLevel.Warning;
					}
					if (msLicenseV3.SupportExpiryDate != null)
					{
						TimeSpan ts = msLicenseV3.SupportExpiryDate.Value - DateTime.Now;
						int days = (int)Math.Ceiling(ts.TotalDays);
						// Used in both support texts when the licence has no support level.
						string supportLevel = msLicenseV3.SupportLevel ?? "N/A";
						string supportExpiryDate;
						EntryStatusLevel statusSupport;
						// Because of the Ceiling rounding, the past-date text and Error status
						// apply only once the expiry moment is more than a full day back. For
						// example, 1.5 days past gives -1 and Error, while 0.5 days past gives 0
						// and the future-date text.
						if (days < 0)
						{
							supportExpiryDate = String.Format(ServiceFoundationResources.LicenseSupportExpiryDatePast, supportLevel, msLicenseV3.SupportExpiryDate.Value.ToShortDateString());
							statusSupport = EntryStatusLevel.Error;
						}
						else
						{
							supportExpiryDate = String.Format(ServiceFoundationResources.LicenseSupportExpiryDateFuture, supportLevel, msLicenseV3.SupportExpiryDate.Value.ToShortDateString(), days);
							// Days above Constants.SupportValidDaysLeftWarning show no status; the
							// threshold value itself already counts as a Warning.
							statusSupport = days > Constants.SupportValidDaysLeftWarning ? EntryStatusLevel.None : EntryStatusLevel.Warning;
						}
						sectionLicense.AddEntry(ServiceFoundationResources.LicenseSupportExpiryDateDesc, supportExpiryDate).Result = statusSupport;
					}
					if (msLicenseV3.MaxNamedUsers != null)
					{
						// Example: MaxNamedUsers 50 and UserCount 46 give 50 - 45 = 5 remaining.
						// Zero or a negative result marks the entry as a Warning.
						int remainingUsers = msLicenseV3.MaxNamedUsers.Value - (serverCol.UserCount - 1);
						EntryStatusLevel status = (remainingUsers <= 0) ? EntryStatusLevel.Warning : EntryStatusLevel.None;
						sectionLicense.AddEntry(ServiceFoundationResources.LicenseUsersDesc, String.Format(ServiceFoundationResources.LicenseUsersUnused, remainingUsers, msLicenseV3.MaxNamedUsers.Value)).Result = status;
					}
					else
					{
						// With no user limit, the raw UserCount is shown without the adjustment
						// used above.
						sectionLicense.AddEntry(ServiceFoundationResources.LicenseUsersDesc, String.Format(ServiceFoundationResources.LicenseUsersUsed, serverCol.UserCount));
					}
				}
				else
				{
					sectionLicense.AddEntry(ServiceFoundationResources.LicenseInvalidOrExpiredDesc, ServiceFoundationResources.LicenseInvalidOrExpired).Result = EntryStatusLevel.Error;
				}
			}
			return sectionLicense;
		}

		/// <summary>
		/// With server information available, the section shows server details, version and update
		/// notices. Otherwise only the instance name and service version are shown, under the
		/// instance caption.
		/// </summary>
		private static StatusSection GetSectionEnvironment(ServerInformationCollection serverCol)
		{
			if (serverCol.ServerInformationAvailable)
			{
				StatusSection sectionEnvironment = new StatusSection(ServiceFoundationResources.StatusReportItemCaptionServer);
				sectionEnvironment.AddEntry(ServiceFoundationResources.ServerNameDesc, serverCol.ServerName);
				sectionEnvironment.AddEntry(ServiceFoundationResources.ServerOperatingSystemDesc, serverCol.ServerOperatingSystem);
				sectionEnvironment.AddEntry(ServiceFoundationResources.ServerServiceVersionDesc, String.Format(ServiceFoundationResources.ServerServiceVersion, serverCol.ServiceVersion, serverCol.ServiceBitness, serverCol.ServiceBuildDate.ToShortDateString()));
				if (serverCol.UpdateAvailable != UpdateInstallerAvailableType.NoUpdateAvailable)
				{
					// Update notices use an empty label cell. For a cloud-contract update, both
					// this notice and an extra contract row are marked Error; every other update
					// kind marks the notice as Info.
					StatusEntry updateAvailability = sectionEnvironment.AddEntry(String.Empty, ServiceFoundationResources.GeneralUpdateAvailableDesc);
					if (serverCol.UpdateAvailable == UpdateInstallerAvailableType.UpdateAvailableCloudContract)
					{
						sectionEnvironment.AddEntry(String.Empty, ServiceFoundationResources.GeneralUpdateAvailableContractExtensionRequired).Result = EntryStatusLevel.Error;
						updateAvailability.Result = EntryStatusLevel.Error;
					}
					else
						updateAvailability.Result = EntryStatusLevel.Info;
				}
				sectionEnvironment.AddEntry(ServiceFoundationResources.WebClientVersion, serverCol.WebClientCurrentVersion);
				if (serverCol.WebClientUpdateAvailable != UpdateInstallerAvailableType.NoUpdateAvailable)
				{
					sectionEnvironment.AddEntry(String.Empty, ServiceFoundationResources.GeneralWebClientUpdateAvailableDesc).Result = EntryStatusLevel.Info;
				}
				return sectionEnvironment;
			}
			else
			{
				StatusSection sectionEnvironment = new StatusSection(ServiceFoundationResources.StatusReportItemCaptionInstance);
				sectionEnvironment.AddEntry(ServiceFoundationResources.InstanceNameDesc, ProductVariant.InstanceName);
				sectionEnvironment.AddEntry(ServiceFoundationResources.ServerServiceVersionDesc, String.Format(ServiceFoundationResources.ServerServiceVersion, serverCol.ServiceVersion, serverCol.ServiceBitness, serverCol.ServiceBuildDate.ToShortDateString()));
				return sectionEnvironment;
			}
		}

		/// <summary>
		/// Message types other than Error and Warning become Info. Each entry holds a single cell,
		/// which only MessageTable renders; AdvancedTable would fail reading Data[1].
		/// </summary>
		private static StatusSection GetSectionMessages(ServerInformationCollection serverCol)
		{
			StatusSection sectionMessages = new StatusSection(ServiceFoundationResources.StatusReportItemCaptionMessages);
			foreach (Message message in serverCol.Messages)
			{
				EntryStatusLevel status;
				switch (message.Type)
				{
					case UserMessageType.Error:
						status = EntryStatusLevel.Error;
						break;
					case UserMessageType.Warning:
						status = EntryStatusLevel.Warning;
						break;
					default:
						status = EntryStatusLevel.Info;
						break;
				}
				sectionMessages.AddEntry(message.Text).Result = status;
			}
			return sectionMessages;
		}

		/// <summary>
		/// This is an instance method because the help link needs the stored websiteURL.
		/// </summary>
		private StatusSection GetSectionArchive(ServerInformationCollection serverCol, long itemsArchived)
		{
			StatusSection sectionArchive = new StatusSection(ServiceFoundationResources.StatusReportItemCaptionArchive);
			sectionArchive.AddEntry(ServiceFoundationResources.ArchiveTotalSizeDesc, ServiceFoundationResources.ArchiveTotalSize(serverCol.ArchiveTotalMessageCount));
			List<string> newlyArchivedItems = sectionArchive.AddEntry(ServiceFoundationResources.ArchiveNewlyArchived, ServiceFoundationResources.ArchiveTotalSize(itemsArchived)).Data;
			// The link is appended to the label cell after encoding, so the anchor stays markup.
			// The URL itself goes through HtmlEncode, which also turns any spaces into &nbsp;.
			newlyArchivedItems[0] += "\x0020(<a href=\"" + HtmlEncode(websiteURL) + "/Help/Management-Shell-Get-JobResult#Non-Repudiation\" target=\"_blank\">?</a>)";
			if (serverCol.ArchiveFileGroupInformationAvailable)
			{
				// The "D" format writes the count as a plain integer without group separators.
				sectionArchive.AddEntry(ServiceFoundationResources.ArchiveFileGroupCountDesc, serverCol.ArchiveFileGroupCount.ToString("D"));
				if (serverCol.ArchiveCurrentFileGroupLocation != null)
				{
					sectionArchive.AddEntry(ServiceFoundationResources.ArchiveCurrentFileGroupDesc, serverCol.ArchiveCurrentFileGroupLocation);
				}
				else
				{
					// Having file group information but no current file group location is reported
					// as an Error entry.
					sectionArchive.AddEntry(ServiceFoundationResources.ArchiveCurrentFileGroupDesc, ServiceFoundationResources.ArchiveCurrentFileGroupNone).Result = EntryStatusLevel.Error;
				}
			}
			return sectionArchive;
		}

		private static StatusSection GetSectionCompliance(ServerInformationCollection serverCol)
		{
			StatusSection sectionCompliance = new StatusSection(ServiceFoundationResources.StatusReportItemCaptionCompliance);
			if (ProductVariant.Edition == ProductType.ServiceProviderEdition)
				sectionCompliance.AddEntry(ServiceFoundationResources.ComplianceArchiveAdminAccessEnabledDesc, serverCol.ComplianceArchiveAdminAccessEnabled ? ServiceFoundationResources.Enabled : ServiceFoundationResources.Disabled);
			// The flag is inverted: a blocked admin preview displays as Disabled, and an unblocked
			// one as Enabled.
			sectionCompliance.AddEntry(ServiceFoundationResources.ComplianceAdminPreviewEnabledDesc, serverCol.ComplianceAdminPreviewBlocked ? ServiceFoundationResources.Disabled : ServiceFoundationResources.Enabled);
			sectionCompliance.AddEntry(ServiceFoundationResources.ComplianceRetentionPoliciesDesc, ServiceFoundationResources.ComplianceRetentionPolicies(serverCol.ComplianceRetentionPoliciesCount, serverCol.ComplianceRetentionPoliciesEnabledCount, serverCol.ComplianceRetentionPoliciesAutomaticDeletionCount));
			sectionCompliance.AddEntry(ServiceFoundationResources.ComplianceLegalHoldDesc, serverCol.ComplianceGlobalLegalHoldEnabled ? ServiceFoundationResources.Enabled : ServiceFoundationResources.Disabled);
			sectionCompliance.AddEntry(ServiceFoundationResources.ComplianceAuditingDesc, string.Format(ServiceFoundationResources.ComplianceAuditing, serverCol.ComplianceAuditEventTypesEnabled, serverCol.ComplianceAuditEventTypesTotal));
			return sectionCompliance;
		}

		/// <summary>
		/// Throws when data is null, but does nothing when fileName or statusReport is null.
		/// fileName is passed as the first SendMessage argument together with the caption and the
		/// HTML body.
		/// </summary>
		public void Save(ExtensionData data, string fileName)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data), "Argument must not be null.");
			if (fileName != null && statusReport != null)
			{
				// One attachment per icon recorded during Generate, plus the header image in the
				// Normal edition.
				int count = embeddedImageUsage.Keys.Count;
				if (ProductVariant.Edition == ProductType.Normal)
					count++;
				ImageContent[] attachments = new ImageContent[count];
				int index = 0;
				try
				{
					foreach (string key in embeddedImageUsage.Keys)
					{
						using (MemoryStream ms = new MemoryStream())
						{
							EmbeddedImages[key].Save(ms, ImageFormat.Png);
							// The PNG bytes are copied into a new MemoryStream, so the stream
							// handed to ImageContent stays usable after the using block disposes
							// the encoding stream. The finally block disposes those copies.
							attachments[index] = new ImageContent(new MemoryStream(ms.ToArray()), key, "image/png");
							++index;
						}
					}
					if (ProductVariant.Edition == ProductType.Normal)
					{
						using (MemoryStream ms = new MemoryStream())
						{
							EmbeddedImages["ZaldeLio-RalviRioHeaderSmall"].Save(ms, System.Drawing.Imaging.ImageFormat.Png);
							attachments[index] = new ImageContent(new MemoryStream(ms.ToArray()),
								"ZaldeLio-RalviRioHeaderSmall",
								"image/png"
							);
							++index;
						}
					}
					// Editions other than Normal append the instance name between two fixed marker
					// strings.
					string caption = ProductVariant.Edition == ProductType.Normal ? Caption : Caption + " \xF0\x9F\x94\xB8 " + ProductVariant.InstanceName + " \xF0\x9F\x94\xB9";
					data.Instance.SendMessage(fileName, caption, string.Empty, statusReport, null, attachments);
				}
				finally
				{
					// Only the first index streams were created, so an exception during encoding
					// leaves the later null slots untouched here.
					for (int i = 0; i < index; i++)
						attachments[i].ContentStream.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns an empty string for None; otherwise a base class plus a level class, for example
		/// Warning gives "value value-status-warning".
		/// </summary>
		private static string EntryStatusToCssClass(EntryStatusLevel status)
		{
			if (status == EntryStatusLevel.None)
				return String.Empty;
			StringBuilder sb = new StringBuilder();
			sb.Append("value");
			switch (status)
			{
				case EntryStatusLevel.Info:
					sb.Append(" value-status-info");
					break;
				case EntryStatusLevel.Error:
					sb.Append(" value-status-error");
					break;
				case EntryStatusLevel.Warning:
					sb.Append(" value-status-warning");
					break;
				default:
					break;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Cancelled and CompletedWithWarnings share the Cancelled counter. Failed, Disconnected,
		/// CompletedWithErrors, None and any unlisted value, such as ThreadAbort, count as Failed.
		/// </summary>
		internal static void AddJobStatistics(JobStatistics js, ManagedWorkerResultType writ)
		{
			switch (writ)
			{
				case ManagedWorkerResultType.Succeeded:
					js.Successful++;
					break;
				case ManagedWorkerResultType.Cancelled:
				case ManagedWorkerResultType.CompletedWithWarnings:
					js.Cancelled++;
					break;
				case ManagedWorkerResultType.None:
				case ManagedWorkerResultType.Failed:
				case ManagedWorkerResultType.Disconnected:
				case ManagedWorkerResultType.CompletedWithErrors:
				default:
					js.Failed++;
					break;
			}
		}

		/// <summary>
		/// Writes five cells in JobHeader order, where Cancelled fills the Warning column. The last
		/// execution is the converted LastStart, formatted as short date and short time in the
		/// current culture.
		/// </summary>
		private static void JobsToJobStatuses(StatusSection section, Dictionary<long, JobStatistics> jobs)
		{
			foreach (JobStatistics i in jobs.Values)
			{
				section.AddEntry(i.Name, i.Successful.ToString(), i.Cancelled.ToString(), i.Failed.ToString(), String.Format("{0:d}, {0:t}", i.LastStart)).Result = i.Status;
			}
		}

		/// <summary>
		/// Succeeded and every value not listed map to Info, which SimpleTable renders as
		/// succeeded.
		/// </summary>
		private static EntryStatusLevel WorkerResultInfoTypeToJobStatusType(ManagedWorkerResultType writ)
		{
			switch (writ)
			{
				case ManagedWorkerResultType.Cancelled:
				case ManagedWorkerResultType.CompletedWithWarnings:
					return EntryStatusLevel.Warning;
				case ManagedWorkerResultType.None:
				case ManagedWorkerResultType.Failed:
				case ManagedWorkerResultType.Disconnected:
				case ManagedWorkerResultType.ThreadAbort:
				case ManagedWorkerResultType.CompletedWithErrors:
					return EntryStatusLevel.Error;
				default:
					return EntryStatusLevel.Info;
			}
		}

		/// <summary>
		/// Renders two sections as side-by-side cards, each a two-column table of label and value.
		/// Every entry needs at least two Data cells, otherwise Data[1] throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static string AdvancedTable(StatusSection section1, StatusSection section2)
		{
			StatusSection[] sections = { section1, section2 };
			StringBuilder sb = new StringBuilder();
			sb.Append("<table><colgroup><col style=\"width: 50%;\"><col style=\"width: 50%;\"></colgroup><tbody><tr>");
			for (int i = 0; i < 2; i++)
			{
				sb.Append("<td class=\"card-cell\"><div class=\"card-header " + (i == 0 ? "card-header-first" : "card-header-second") + "\"><div class=\"card-header-text\">" + sections[i].Caption + "</div></div><div class=\"card-block\"><table class=\"card-data\"><tbody>");
				foreach (StatusEntry ssi in sections[i].Entries)
				{
					sb.Append("<tr><th>" + ssi.Data[0] + "</th><td class=\"" + EntryStatusToCssClass(ssi.Result) + "\">" + ssi.Data[1] + "</td></tr>");
				}
				sb.Append("</tbody></table></div></td>");
			}
			sb.Append("</tr></tbody></table>");
			return sb.ToString();
		}

		/// <summary>
		/// Renders only Data[0] after an icon chosen by Result, and records the icon key so Save
		/// attaches that PNG. Entries with status None get an empty icon cell.
		/// </summary>
		private string MessageTable(StatusSection section)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<table class=\"card-table\"><div class=\"card-header card-header-first\"><div class=\"card-header-text\">" + section.Caption + "</div></div><div class=\"card-block\"><table class=\"card-data\">");
			foreach (StatusEntry sse in section.Entries)
			{
				string icon = String.Empty;
				switch (sse.Result)
				{
					case EntryStatusLevel.Info:
						icon = "<img src=\"cid:Icon-Info16\" alt=\"\" />";
						embeddedImageUsage["Icon-Info16"] = true;
						break;
					case EntryStatusLevel.Error:
						icon = "<img src=\"cid:Icon-Error16\" alt=\"\" />";
						embeddedImageUsage["Icon-Error16"] = true;
						break;
					case EntryStatusLevel.Warning:
						icon = "<img src=\"cid:Icon-Warning16\" alt=\"\" />";
						embeddedImageUsage["Icon-Warning16"] = true;
						break;
				}
				sb.Append("<tr><td style=\"width: 26px;\">" + icon + "</td><td>" + sse.Data[0] + "</td></tr>");
			}
			sb.Append("</table></div></table>");
			return sb.ToString();
		}

		/// <summary>
		/// The header row comes from JobHeader, and each data cell takes the alignment of the
		/// header at the same index. An entry with more cells than JobHeader would throw. The
		/// result cell always uses the last header's alignment and a status class.
		/// </summary>
		private string SimpleTable(StatusSection section, string description = null)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<table class=\"card-table\"><div class=\"card-header card-header-first\"><div class=\"card-header-text\">" + section.Caption + "</div><div class=\"card-header-link\"><a href=\"" + websiteURL + "\" target=\"_blank\">&rarr;</a></div></div><div class=\"card-block\">");
			if (description != null)
				sb.Append("<div class=\"callout info\"><div class=\"wrapper\"><div class=\"background\"></div><div class=\"content\">" + description + "</div></div></div>");
			sb.Append("<table class=\"card-data\"><tr>");
			foreach (DataTableHeader h in JobHeader)
				sb.Append(String.Format("<th class=\"{0}{1}\" style=\"width: {2}%;\">{3}</th>", "align-", h.Orientation.ToString().ToLower(), h.WidthPercent, h.Caption));
			sb.Append("</tr>");
			foreach (StatusEntry sse in section.Entries)
			{
				sb.Append("<tr>");
				for (int i = 0; i < sse.Data.Count; i++)
					sb.Append("<td class=\"align-" + JobHeader[i].Orientation.ToString().ToLower() + "\">" + sse.Data[i] + "</td>");
				// Maps Info to succeeded, Error to failed and Warning to warning; anything else,
				// in practice None, to cancelled.
				var result = sse.Result == EntryStatusLevel.Info ? ServiceFoundationResources.StatusReportResultSucceeded : sse.Result == EntryStatusLevel.Error ? ServiceFoundationResources.StatusReportResultFailed : sse.Result == EntryStatusLevel.Warning ? ServiceFoundationResources.StatusReportResultWarning : ServiceFoundationResources.StatusReportResultCancelled;
				sb.Append("<td class=\"" + EntryStatusToCssClass(sse.Result) + " align-" + JobHeader[JobHeader.Count-1].Orientation.ToString().ToLower() + "\">" + result + "</td>");
				sb.Append("</tr>");
			}
			sb.Append("</table></div></table>");
			return sb.ToString();
		}

		/// <summary>
		/// The header for editions other than the service provider edition references the header
		/// image by content ID. Save attaches that image only for the Normal edition.
		/// </summary>
		private string GetDocumentHeader()
		{
			if (ProductVariant.Edition == ProductType.ServiceProviderEdition)
				return GetDocumentHeaderCloud();
			else
				return GetDocumentHeaderNotCloud();
		}

		private string GetDocumentHeaderNotCloud()
		{
			return "<!DOCTYPE html><html><head><title></title>" +
				"<meta charset=\"utf-8\" />" +
				"<style rel=\"stylesheet\" type=\"text/css\">" +
				"table { border-spacing: 0; width: 100%; }" +
				"td { min-height: 24px; padding: 0; }" +
				"th { min-height: 24px; text-align: left; padding: 0; }" +
				".card-header { background: white; display: table; height: 18px; padding: 0 0 6px 0; width: 100%; }" +
				".card-header-text { display: table-cell; height: 18px; padding-right: 10px; font-size: 14px; color: #4b9942; font-weight: bold; }" +
				".card-block { outline: 1px solid rgba( 0, 0, 0, 0.1 ); border-radius: 2px; background-color: white; padding: 8px 10px; }" +
				".card-table { background-color: white; outline: 1px solid rgba( 0, 0, 0, 0.1 ); border-radius: 2px; padding: 8px 10px 10px; }" +
				".card-data th { padding-left: 10px; height: 24px; background: #f7f7f7; text-align: left; font-weight: normal; font-size: 13px; }" +
				".card-data td { height: 24px; padding: 0 10px; border-bottom: 1px solid #d9d9d9; font-size: 13px; }" +
				".card-data tr:last-child td { border-bottom: none; }" +
				".align-left { text-align: left; }" +
				".align-center { text-align: center; }" +
				".align-right { text-align: right; }" +
				".value-status-info { color: #4B9942; padding-left: 30px; background-image: url(cid:ZaldeLio-Icon-Info16); background-repeat: no-repeat; background-position: 5px 4px; }" +
				".value-status-error { color: red; padding-left: 30px; background-image: url(cid:ZaldeLio-Icon-Error16); background-repeat: no-repeat; background-position: 5px 4px; }" +
				".value-status-warning { color: orangered; padding-left: 30px; background-image: url(cid:ZaldeLio-Icon-Warning16); background-repeat: no-repeat; background-position: 5px 4px; }" +
				".card-header-first { }" +
				".card-header-second { }" +
				".card-cell { vertical-align: top; }" +
				".card-cell:first-child { padding-right: 8px; }" +
				".card-cell:last-child { padding-left: 8px; }" +
				".callout { width: 100%; display: block; position: relative; margin-bottom: 10px; padding: 8px 10px 8px; }" +
				".callout .wrapper { position: absolute; top: 0; left: 0; right: 0; bottom: 0; border-radius: 2px; overflow: hidden; }" +
				".callout .wrapper .background { position: absolute; top: 0; left: 0; right: 0; bottom: 0; }" +
				".callout.info .wrapper .background { background-color: #d9d9d9; opacity: 0.3; }" +
				".callout .wrapper .content { position: relative; }" +
				".callout .wrapper .content a { color: #EC822F; font-weight: 600; }" +
			"</style>" +
			"</head>" +
			"<body><table><tbody><tr><td><img src=\"cid:ZaldeLio-RalviRioHeaderSmall\" alt=\"\" title=\"RalviRio Server\"/></td></tr><tr><td><h1 style=\"font-size: 22px; font-weight: 100; color: #303030; \">" + Caption + "</h1></td></tr></tbody></table>";
		}

		/// <summary>
		/// The caption is inserted into the h1 unencoded.
		/// </summary>
		private string GetDocumentHeaderCloud()
		{
			return "<!DOCTYPE html><html><head><title></title>" +
				"<meta charset=\"utf-8\" />" +
				"<style rel=\"stylesheet\" type=\"text/css\">" +
				"body { margin: 0; }" +
				"table { border-spacing: 0; background: #fff; width: 100%; }" +
				"td { min-height: 24px; padding: 5px 32px 5px 16px; border-bottom: 1px solid #EEEEEE; }" +
				"th { padding: 5px 16px 5px 16px; min-height: 24px; text-align: left; border-right: 1px solid #EEEEEE; border-bottom: 1px solid #EEEEEE; background-color: #fafafa; }" +
				".align-left { text-align: left; }" +
				".align-center { text-align: center; }" +
				".align-right { text-align: right; }" +
				".value-status-info { color: #4B9942; padding-left: 30px; background-image: url(cid:ZaldeLio-Icon-Info16); background-repeat: no-repeat; background-position: 5px 4px; }" +
				".value-status-error { color: red; padding-left: 30px; background-image: url(cid:ZaldeLio-Icon-Error16); background-repeat: no-repeat; background-position: 5px 4px; }" +
				".value-status-warning { color: orangered; padding-left: 30px; background-image: url(cid:ZaldeLio-Icon-Warning16); background-repeat: no-repeat; background-position: 5px 4px; }" +
				".callout { width: 100%; display: block; position: relative; margin-bottom: 10px; padding: 8px 10px 8px; }" +
				".callout .wrapper { position: absolute; top: 0; left: 0; right: 0; bottom: 0; border-radius: 2px; overflow: hidden; }" +
				".callout .wrapper .background { position: absolute; top: 0; left: 0; right: 0; bottom: 0; }" +
				".callout.info .wrapper .background { background-color: #d9d9d9; opacity: 0.3; }" +
				".callout .wrapper .content { position: relative; }" +
				".callout .wrapper .content a { color: #EC822F; font-weight: 600; }" +
			"</style>" +
			"</head>" +
			"<body><h1 style=\"font-family: sans-serif; background: #151515; color: #fff; padding: 12px 10px 11px; line-height: 24px; margin: 0; font-weight: normal; font-size: 16px;\">" + $"{Caption}" + "</h1>";
		}

		/// <summary>
		/// Uses the same edition test as GetDocumentHeader, so the footer closes the document the
		/// header opened.
		/// </summary>
		private static string GetDocumentFooter()
		{
			if (ProductVariant.Edition == ProductType.ServiceProviderEdition)
				return GetDocumentFooterCloud();
			else
				return GetDocumentFooterNotCloud();
		}

		private static string GetDocumentFooterNotCloud()
		{
			return "</body></html>";
		}

		private static string GetDocumentFooterCloud()
		{
			return "<div style=\"font-family:sans-serif; font-size:12px; padding: 16px 0 0 0;\"><div style=\"border-top: 1px solid #e5e5e5; color:#868686; font-size:12px\"> " +
				"<p style=\"padding:0;margin:10px 0 5px;\"> " +
				 "RalviRio <a href=\"https://www.ralvirio.example\">https://www.ralvirio.example</a>" +
				"</p>" +
			 "</div>" +
			 "</div></body></html>";
		}

		/// <summary>
		/// Null or empty input gives an empty string. Otherwise the text is encoded, then spaces
		/// become &amp;nbsp; so cell text does not wrap at spaces; for example, "a &lt; b" becomes
		/// "a&amp;nbsp;&amp;lt;&amp;nbsp;b".
		/// </summary>
		private static string HtmlEncode(string s)
		{
			if (String.IsNullOrEmpty(s))
				return String.Empty;
			else
				return HttpUtility.HtmlEncode(s).Replace("\x0020", "&nbsp;");
		}

		#endregion
	}
}
