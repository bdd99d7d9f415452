/*
 * Builds an HTML status e-mail and sends it with inline images. CreateReport groups worker and job
 * results into per-profile and per-job summaries, gathers license, environment, message, archive
 * and compliance data into ReportSection rows, and renders everything into one HTML string.
 * Rendering also records which message icons the markup references. Send later attaches those
 * icons, and the header image for the Server product, as content-id images and mails the stored
 * HTML. CreateReport must run before Send, because Send reads the per-report state it leaves
 * behind and does nothing while no report exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.ServiceFoundation;
using ServerMessage = DashboardMessage;
using MessageType = RalviRio.Common.Types.UserMessageType;

internal sealed class StatusReportBuilder
{
    /// <summary>
    /// Keys are the content-id names that the markup references as "cid:...", and Send looks up the
    /// bitmaps by those same keys.
    /// </summary>
    private static readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap> {
        { headerImage, RalviRio.Resources.Images.RalviRioHeaderSmall },
        { warningIcon, RalviRio.Resources.Icons.Warning16 },
        { infoIcon, RalviRio.Resources.Icons.Info16 },
        { errorIcon, RalviRio.Resources.Icons.Error16 }
    };

    /// <summary>
    /// Six columns whose widths add up to 100 percent. RenderSingleColumnSection takes the
    /// alignment of each data cell from the header at the same index and uses the last header for
    /// the result cell.
    /// </summary>
    private static readonly List<DataTableHeader> dataTableHeaders = new List<DataTableHeader> {
        new DataTableHeader(SR.StatusReportTableName, 40, DataTableHeader.TextOrientation.Left),
        new DataTableHeader(SR.StatusReportTableSuccessful, 10, DataTableHeader.TextOrientation.Right),
        new DataTableHeader(SR.StatusReportTableWarning, 10, DataTableHeader.TextOrientation.Right),
        new DataTableHeader(SR.StatusReportTableFailed, 10, DataTableHeader.TextOrientation.Right),
        new DataTableHeader(SR.StatusReportTableLastExecution, 19, DataTableHeader.TextOrientation.Left),
        new DataTableHeader(SR.StatusReportTableLastResult, 11, DataTableHeader.TextOrientation.Center)
    };

    /// <summary>
    /// Names of the icons that RenderDashboardMessages placed in the markup; only the keys matter.
    /// Cleared per report and used by Send to decide which images to attach.
    /// </summary>
    private Dictionary<string, bool> usedIcons = new Dictionary<string, bool>();

    /// <summary>
    /// Null until CreateReport has run; Send returns early while it is null.
    /// </summary>
    private string reportHtml;

    /// <summary>
    /// Shown next to section captions; set by CreateReport before any section is rendered.
    /// </summary>
    private string dateRangeLabel = "";

    /// <summary>
    /// Prepended to the mail subject; reset for each report and set only when CallForAction finds
    /// an all-failed profile or job.
    /// </summary>
    private string callForActionPrefix = "";

    /// <summary>
    /// Must match the "cid:ms-header.png" reference in the server header markup, or the attached
    /// image would not display.
    /// </summary>
    private const string headerImage = "ms-header.png";

    private const string warningIcon = "warning.png";

    private const string infoIcon = "info.png";

    private const string errorIcon = "error.png";

    private const string copyright = "&copy; RalviRio Software GmbH";

    private const string fontFamily = "font-family: 'Source Sans Pro',sans-serif;";

    private const string fontColor = "color: #5a5a5a;";

    private const string fontSize = "font-size: 14px;";

    private const string lineHeight = "line-height: 21px;";

    private const string borderCollapse = "border-collapse: collapse;";

    private const string textAlign = "text-align: left;";

    private const string vAlign = "vertical-align: top;";

    private const string dataTableThCSS = "font-size: 14px;vertical-align: top;font-family: 'Source Sans Pro',sans-serif;line-height: normal;padding: 4px 8px;white-space: nowrap;background-color: #505050;color: #ffffff;font-weight: normal;";

    private const string captionCSS = "color: #e65f1e;border-bottom: 1px solid #ebebeb;font-size: 18px;padding: 0 3px 0 3px;margin-bottom: 4px;line-height: 36px;height: 30px;";

    private const string messageIconsCSS = "vertical-align: text-bottom;height: 16px;width: 16px;margin-right: -5px;";

    private const string itemCSS = "border-collapse: collapse;font-size: 14px;margin: 10px 10px 0 10px;width: 100%;";

    private const string singleTableTdCSS = "padding-bottom:0;";

    private const string smallTextCSS = "font-size: 10px;";

    private const string smallCaptionTextCSS = "font-size: 12px;";

    /// <summary>
    /// Non-Server products get the cloud caption alone; Server prefixes the full application name
    /// to the generic caption.
    /// </summary>
    public string Caption
    {
        get
        {
            if (ProductInfo.ProductType != ProductType.Server)
            {
                return SR.StatusReportCaptionCloud;
            }
            return $"{ProductInfo.GetFullAppName(false)} {SR.StatusReportCaption}";
        }
    }

    /// <summary>
    /// Succeeded counts as successful; Cancelled and CompletedWithWarnings count as warnings; every
    /// other value, including None and Disconnected, counts as failed.
    /// </summary>
    internal static void TallyResult(WorkerResultSummary entry, ManagedWorkerResultType resultType)
    {
        switch (resultType)
        {
            case ManagedWorkerResultType.Succeeded:
                entry.Successful++;
                break;
            case ManagedWorkerResultType.Cancelled:
            case ManagedWorkerResultType.CompletedWithWarnings:
                entry.Warning++;
                break;
            default:
                entry.Failed++;
                break;
        }
    }

    /// <summary>
    /// Resets the per-report fields first, so a reused builder does not carry over the icons or
    /// prefix of an earlier report. Results are collected before rendering because the archive
    /// section needs the itemsArchived total returned by CollectWorkerResults. Sections are
    /// appended in a fixed order: header, license and environment, messages (only when any exist),
    /// archive and compliance, then archiving, export and job statistics (each only when
    /// non-empty), and finally the footer.
    /// </summary>
    public void CreateReport(string dateRangeLabel, DashboardInfo dashboardInfo, LicenseInfo licenseInfo, WorkerResultList workerResultList, JobResultList jobResultList, TimeZoneInfo timeZoneInfo, int? cloudUserLicenseCount)
    {
        StringBuilder html = new StringBuilder();
        usedIcons.Clear();
        this.dateRangeLabel = dateRangeLabel;
        callForActionPrefix = "";
        Dictionary<long, WorkerResultSummary> archivingResults;
        Dictionary<long, WorkerResultSummary> exportResults;
        long itemsArchived = CollectWorkerResults(workerResultList, timeZoneInfo, out archivingResults, out exportResults);
        Dictionary<long, WorkerResultSummary> jobResults;
        CollectJobResults(jobResultList, timeZoneInfo, out jobResults);
        if (CallForAction(workerResultList, jobResultList))
        {
            // The subject prefix is the resource text in upper case inside brackets, followed by a
            // space.
            callForActionPrefix = "[" + SR.StatusReportActionPrefix.ToUpper() + "] ";
        }
        html.Append(RenderHeader());
        ReportSection left = CollectLicenseInfo(dashboardInfo, licenseInfo, cloudUserLicenseCount);
        ReportSection right = CollectEnvironmentInfo(dashboardInfo);
        html.Append(RenderTwoColumnSection(left, right));
        ReportSection messages = CollectMessages(dashboardInfo);
        if (messages.Rows.Count > 0)
        {
            html.Append(RenderDashboardMessages(messages));
        }
        ReportSection archive = CollectArchiveInfo(dashboardInfo, itemsArchived);
        ReportSection compliance = CollectComplianceInfo(dashboardInfo);
        html.Append(RenderTwoColumnSection(archive, compliance));
        if (archivingResults.Count > 0)
        {
            ReportSection archivingSection = new ReportSection(SR.StatusReportItemCaptionArchivingStatistics);
            AppendResultsToItem(archivingSection, archivingResults);
            html.Append(RenderSingleColumnSection(archivingSection));
        }
        if (exportResults.Count > 0)
        {
            ReportSection exportSection = new ReportSection(SR.StatusReportItemCaptionExportStatistics);
            AppendResultsToItem(exportSection, exportResults);
            html.Append(RenderSingleColumnSection(exportSection));
        }
        if (jobResults.Count > 0)
        {
            ReportSection jobsSection = new ReportSection(SR.StatusReportItemCaptionJobs);
            AppendResultsToItem(jobsSection, jobResults);
            StringBuilder notice = new StringBuilder();
            notice.AppendFormat("<b>{0}</b> ", SR.StatusReportJobsNoticeHeader);
            // Built as markup, with &gt; separators, and passed as the notice string, which
            // RenderSingleColumnSection inserts without escaping.
            string text = $"<em>{SR.NodeAdminToolsFolder} &gt; {SR.NodeManagementShellFolder} &gt; {SR.NodeJobResults}</em>";
            notice.Append(SR.StatusReportJobsNoticeMessage(text));
            html.Append(RenderSingleColumnSection(jobsSection, notice.ToString()));
        }
        html.Append(RenderFooter());
        reportHtml = html.ToString();
    }

    /// <summary>
    /// Expects UTC input and overwrites the fields in place, so it must run only once per summary,
    /// after all newer-than comparisons are done.
    /// </summary>
    private static void ConvertTimesFromUtc(WorkerResultSummary workerResult, TimeZoneInfo timeZoneInfo)
    {
        workerResult.LastExecutionStart = TimeZoneInfo.ConvertTimeFromUtc(workerResult.LastExecutionStart, timeZoneInfo);
        workerResult.LastExecutionEnd = TimeZoneInfo.ConvertTimeFromUtc(workerResult.LastExecutionEnd, timeZoneInfo);
    }

    /// <summary>
    /// Groups results per profile into an archiving dictionary (types 'B' and 'I') or an export
    /// dictionary (type 'E'), counting outcomes and keeping the state and times of the latest
    /// completion. Results without a ProfileID get their own negative keys -1, -2, … so each one
    /// becomes a separate row, and that counter is shared by both dictionaries. Results of type 'B'
    /// and 'I' for profile 7 merge into one archiving row, while an 'E' result for profile 7 goes
    /// to the export dictionary.
    /// </summary>
    private static long CollectWorkerResults(WorkerResultList workerResultList, TimeZoneInfo timeZoneInfo, out Dictionary<long, WorkerResultSummary> archivingResults, out Dictionary<long, WorkerResultSummary> exportResults)
    {
        archivingResults = new Dictionary<long, WorkerResultSummary>();
        exportResults = new Dictionary<long, WorkerResultSummary>();
        long itemsArchived = 0L;
        int nextAnonymousKey = -1;
        foreach (WorkerResult workerResult in workerResultList)
        {
            long key;
            if (!workerResult.ProfileID.HasValue)
            {
                key = nextAnonymousKey;
                nextAnonymousKey--;
            }
            else
            {
                key = workerResult.ProfileID.Value;
            }
            // Added before the type switch, so the returned total also includes results of types
            // that are skipped below.
            itemsArchived += workerResult.ItemsArchived;
            Dictionary<long, WorkerResultSummary> dictionary;
            switch (workerResult.Type)
            {
                case 'B':
                case 'I':
                    dictionary = archivingResults;
                    break;
                case 'E':
                    dictionary = exportResults;
                    break;
                default:
                    continue;
            }
            if (dictionary.ContainsKey(key))
            {
                // Compared while both times are still UTC. An equal completion time keeps the
                // result seen first; tallying happens either way.
                bool isNewer = workerResult.CompleteTime > dictionary[key].LastExecutionEnd;
                TallyResult(dictionary[key], workerResult.Result);
                if (isNewer)
                {
                    dictionary[key].State = WorkerResultToState(workerResult.Result);
                    dictionary[key].LastExecutionEnd = workerResult.CompleteTime;
                    dictionary[key].LastExecutionStart = workerResult.StartTime;
                }
            }
            else
            {
                WorkerResultSummary summary = new WorkerResultSummary();
                summary.State = WorkerResultToState(workerResult.Result);
                summary.LastExecutionEnd = workerResult.CompleteTime;
                summary.LastExecutionStart = workerResult.StartTime;
                // The display name comes from the first result seen for the key and is not updated
                // later.
                summary.Name = workerResult.ProfileNameForDisplay;
                TallyResult(summary, workerResult.Result);
                dictionary.Add(key, summary);
            }
        }
        // Times are converted only after the loop; converting inside it would compare local stored
        // times against UTC CompleteTime values.
        foreach (KeyValuePair<long, WorkerResultSummary> item in archivingResults.Concat(exportResults))
        {
            ConvertTimesFromUtc(item.Value, timeZoneInfo);
        }
        return itemsArchived;
    }

    /// <summary>
    /// Same grouping as for workers, keyed by JobID. Results with no completion time or no job name
    /// are skipped entirely, so they add neither counts nor rows.
    /// </summary>
    private static void CollectJobResults(JobResultList jobResultList, TimeZoneInfo timeZoneInfo, out Dictionary<long, WorkerResultSummary> jobResults)
    {
        jobResults = new Dictionary<long, WorkerResultSummary>();
        foreach (JobResult jobResult in jobResultList)
        {
            if (jobResult.CompleteDateTime.HasValue && jobResult.JobName != null)
            {
                if (jobResults.ContainsKey(jobResult.JobID))
                {
                    DateTime? completeDateTime = jobResult.CompleteDateTime;
                    DateTime lastExecutionEnd = jobResults[jobResult.JobID].LastExecutionEnd;
                    bool isNewer = completeDateTime.HasValue && completeDateTime.GetValueOrDefault() > lastExecutionEnd;
                    TallyResult(jobResults[jobResult.JobID], jobResult.Result);
                    if (isNewer)
                    {
                        jobResults[jobResult.JobID].State = WorkerResultToState(jobResult.Result);
                        jobResults[jobResult.JobID].LastExecutionEnd = jobResult.CompleteDateTime.Value;
                        jobResults[jobResult.JobID].LastExecutionStart = jobResult.StartDateTime;
                    }
                }
                else
                {
                    WorkerResultSummary summary = new WorkerResultSummary();
                    summary.State = WorkerResultToState(jobResult.Result);
                    summary.LastExecutionEnd = jobResult.CompleteDateTime.Value;
                    summary.LastExecutionStart = jobResult.StartDateTime;
                    summary.Name = jobResult.JobName;
                    TallyResult(summary, jobResult.Result);
                    jobResults.Add(jobResult.JobID, summary);
                }
            }
        }
        foreach (KeyValuePair<long, WorkerResultSummary> entry in jobResults)
        {
            ConvertTimesFromUtc(entry.Value, timeZoneInfo);
        }
    }

    /// <summary>
    /// For Server, a missing license gives a single error row. Otherwise the rows show the licensee
    /// (with a trial note for limited trials), the expiry, the support and the user usage. For
    /// other products only the cloud archive count is shown, and the section stays empty when that
    /// count is absent.
    /// </summary>
    private static ReportSection CollectLicenseInfo(DashboardInfo dashboardInfo, LicenseInfo licenseInfo, int? cloudUserLicenseCount)
    {
        ReportSection reportItem = new ReportSection(SR.StatusReportItemCaptionLicense);
        if (ProductInfo.ProductType == ProductType.Server)
        {
            if (licenseInfo != null)
            {
                string[] cols = new string[2] { SR.LicenseLicensedToDesc, licenseInfo.CustomerName + ((licenseInfo.IsLimitedTrial == true) ? (" " + SR.LicenseLicensedToTrial) : "") };
                reportItem.AddRow(cols);
                if (licenseInfo.ValidTo.HasValue)
                {
                    // Days are rounded up: with ValidTo tomorrow at 10:00 and now today at 16:00,
                    // 0.75 days gives 1. The row turns into a warning at or below the threshold.
                    int daysLeft = (int)Math.Ceiling((licenseInfo.ValidTo.Value - DateTime.Now).TotalDays);
                    ReportRow reportRow = reportItem.AddRow(SR.LicenseLicenseExpiryDateDesc, string.Format(SR.LicenseLicenseExpiryDate, licenseInfo.ValidTo.Value.ToShortDateString(), daysLeft));
                    if (daysLeft <= ThresholdSettings.SoonExpiringDaysLicense)
                    {
                        reportRow.State = RowState.Warning;
                    }
                }
                if (licenseInfo.SupportExpiryDate.HasValue)
                {
                    // Rounding up keeps a support end date up to a day in the past at 0; expiring
                    // 6 hours ago gives -0.25, which rounds to 0, so the "future" text with 0 days
                    // is shown. Only -1 or less is shown as past, as an error.
                    int supportDaysLeft = (int)Math.Ceiling((licenseInfo.SupportExpiryDate.Value - DateTime.Now).TotalDays);
                    string text;
                    string supportLevel = licenseInfo.SupportLevel ?? "Support";
                    RowState state;
                    if (supportDaysLeft < 0)
                    {
                        text = string.Format(SR.LicenseSupportExpiryDatePast, supportLevel, licenseInfo.SupportExpiryDate.Value.ToShortDateString());
                        state = RowState.Error;
                    }
                    else
                    {
                        text = string.Format(SR.LicenseSupportExpiryDateFuture, supportLevel, licenseInfo.SupportExpiryDate.Value.ToShortDateString(), supportDaysLeft);
                        state = ((supportDaysLeft > ThresholdSettings.SoonExpiringDaysSupport) ? RowState.None : RowState.Warning);
                    }
                    reportItem.AddRow(SR.LicenseSupportExpiryDateDesc, text).State = state;
                }
                if (licenseInfo.MaxNamedUsers.HasValue)
                {
                    // One user is left out of the count: MaxNamedUsers 50 with UserCount 46 gives
                    // 50 - 45 = 5 unused. Zero or fewer unused users marks the row as a warning.
                    int unusedUsers = licenseInfo.MaxNamedUsers.Value - (dashboardInfo.UserCount - 1);
                    RowState usersState = ((unusedUsers <= 0) ? RowState.Warning : RowState.None);
                    reportItem.AddRow(SR.LicenseUsersDesc, string.Format(SR.LicenseUsersUnused, unusedUsers, licenseInfo.MaxNamedUsers.Value)).State = usersState;
                }
                else
                {
                    reportItem.AddRow(SR.LicenseUsersDesc, string.Format(SR.LicenseUsersUsed, dashboardInfo.UserCount));
                }
            }
            else
            {
                reportItem.AddRow(SR.LicenseInvalidOrExpiredDesc, SR.LicenseInvalidOrExpired).State = RowState.Error;
            }
        }
        else if (cloudUserLicenseCount.HasValue)
        {
            reportItem.AddRow(SR.LicenseArchivesDesc, SR.LicenseArchivesUsed(cloudUserLicenseCount.Value));
        }
        return reportItem;
    }

    /// <summary>
    /// With server information, lists the server, operating system, version and update notices.
    /// Without it, falls back to instance details from ProductInfo, adding the URL alias only when
    /// one is set.
    /// </summary>
    private static ReportSection CollectEnvironmentInfo(DashboardInfo dashboardInfo)
    {
        if (dashboardInfo.ServerInformationAvailable)
        {
            ReportSection reportItem = new ReportSection(SR.StatusReportItemCaptionServer);
            reportItem.AddRow(SR.ServerNameDesc, dashboardInfo.ServerName);
            reportItem.AddRow(SR.ServerOperatingSystemDesc, dashboardInfo.ServerOperatingSystem);
            reportItem.AddRow(SR.ServerServiceVersionDesc, string.Format(SR.ServerServiceVersion, dashboardInfo.ServiceVersion, dashboardInfo.ServiceBitness, dashboardInfo.ServiceBuildDate.ToShortDateString()));
            // Any non-zero availability adds the update row. ContractExtensionRequired turns that
            // row and an extra explanation row into errors; any other value shows the row in
            // green.
            if (dashboardInfo.UpdateAvailable != 0)
            {
                ReportRow updateRow = reportItem.AddRow("", SR.GeneralUpdateAvailableDesc);
                if (dashboardInfo.UpdateAvailable == UpdateAvailability.ContractExtensionRequired)
                {
                    reportItem.AddRow("", SR.GeneralUpdateAvailableContractExtensionRequired).State = RowState.Error;
                    updateRow.State = RowState.Error;
                }
                else
                {
                    updateRow.State = RowState.OK;
                }
            }
            reportItem.AddRow(SR.WebClientVersion, dashboardInfo.WebClientCurrentVersion);
            if (dashboardInfo.WebClientUpdateAvailable != 0)
            {
                reportItem.AddRow("", SR.GeneralWebClientUpdateAvailableDesc).State = RowState.OK;
            }
            return reportItem;
        }
        ReportSection instanceItem = new ReportSection(SR.StatusReportItemCaptionInstance);
        instanceItem.AddRow(SR.InstanceNameDesc, ProductInfo.SPEInstanceID);
        if (!string.IsNullOrEmpty(ProductInfo.SPEInstanceURLAlias))
        {
            instanceItem.AddRow(SR.InstanceURLAliasDesc, ProductInfo.SPEInstanceURLAlias);
        }
        instanceItem.AddRow(SR.ServerServiceVersionDesc, string.Format(SR.ServerServiceVersion, dashboardInfo.ServiceVersion, dashboardInfo.ServiceBitness, dashboardInfo.ServiceBuildDate.ToShortDateString()));
        return instanceItem;
    }

    /// <summary>
    /// Each message becomes a one-column row. Types other than Error and Warning map to OK, which
    /// RenderDashboardMessages shows with the info icon.
    /// </summary>
    private static ReportSection CollectMessages(DashboardInfo dashboardInfo)
    {
        ReportSection reportItem = new ReportSection(SR.StatusReportItemCaptionMessages);
        foreach (ServerMessage message in dashboardInfo.Messages)
        {
            RowState state;
            switch (message.Type)
            {
                case MessageType.Error:
                    state = RowState.Error;
                    break;
                case MessageType.Warning:
                    state = RowState.Warning;
                    break;
                default:
                    state = RowState.OK;
                    break;
            }
            reportItem.AddRow(message.Text).State = state;
        }
        return reportItem;
    }

    /// <summary>
    /// An instance method because it reads dateRangeLabel. The label span is appended to the first
    /// column after AddRow has already escaped it, so the span stays markup while the label itself
    /// is escaped on its own.
    /// </summary>
    private ReportSection CollectArchiveInfo(DashboardInfo dashboardInfo, long itemsArchived)
    {
        ReportSection reportItem = new ReportSection(SR.StatusReportItemCaptionArchive);
        reportItem.AddRow(SR.ArchiveTotalSizeDesc, SR.ArchiveTotalSize(dashboardInfo.ArchiveTotalMessageCount));
        ReportRow newlyArchivedRow = reportItem.AddRow(SR.ArchiveNewlyArchived, SR.ArchiveTotalSize(itemsArchived));
        List<string> columns = newlyArchivedRow.Columns;
        columns[0] = columns[0] + " <span style=\"font-size: 10px;\">(" + EscapeAndObfuscate(dateRangeLabel) + ")</span>";
        if (dashboardInfo.ArchiveFileGroupInformationAvailable)
        {
            reportItem.AddRow(SR.ArchiveFileGroupCountDesc, dashboardInfo.ArchiveFileGroupCount.ToString("N0"));
            if (dashboardInfo.ArchiveCurrentFileGroupLocation != null)
            {
                reportItem.AddRow(SR.ArchiveCurrentFileGroupDesc, dashboardInfo.ArchiveCurrentFileGroupLocation);
            }
            else
            {
                reportItem.AddRow(SR.ArchiveCurrentFileGroupDesc, SR.ArchiveCurrentFileGroupNone).State = RowState.Error;
            }
        }
        return reportItem;
    }

    /// <summary>
    /// The admin access row appears only for ServiceProviderEdition. The preview row inverts the
    /// "blocked" flag, so false shows as enabled.
    /// </summary>
    private static ReportSection CollectComplianceInfo(DashboardInfo dashboardInfo)
    {
        ReportSection reportItem = new ReportSection(SR.StatusReportItemCaptionCompliance);
        if (ProductInfo.ProductType == ProductType.ServiceProviderEdition)
        {
            reportItem.AddRow(SR.ComplianceArchiveAdminAccessEnabledDesc, (!dashboardInfo.ComplianceArchiveAdminAccessEnabled) ? SR.Disabled : SR.Enabled);
        }
        reportItem.AddRow(SR.ComplianceAdminPreviewEnabledDesc, (!dashboardInfo.ComplianceAdminPreviewBlocked) ? SR.Enabled : SR.Disabled);
        reportItem.AddRow(SR.ComplianceRetentionPoliciesDesc, SR.ComplianceRetentionPoliciesStatistics(dashboardInfo.ComplianceRetentionPoliciesCount, dashboardInfo.ComplianceRetentionPoliciesEnabledCount, dashboardInfo.ComplianceRetentionPoliciesAutomaticDeletionCount));
        reportItem.AddRow(SR.ComplianceLegalHoldDesc, dashboardInfo.ComplianceGlobalLegalHoldEnabled ? SR.Enabled : SR.Disabled);
        reportItem.AddRow(SR.ComplianceAuditingDesc, string.Format(SR.ComplianceAuditing, dashboardInfo.ComplianceAuditEventTypesEnabled, dashboardInfo.ComplianceAuditEventTypesTotal));
        return reportItem;
    }

    /// <summary>
    /// Requires a lease, because mailing goes through handle.Instance. It returns silently when
    /// there is no recipient or no report. The attachment array holds one entry per used icon, plus
    /// the header image for Server, since only the server header references it.
    /// </summary>
    public void Send(InstanceLease handle, string recipient)
    {
        if (handle == null)
        {
            throw new ArgumentNullException("handle", "Send() must be executed within a valid RalviRio handle");
        }
        if (recipient == null || reportHtml == null)
        {
            return;
        }
        int attachmentCount = usedIcons.Keys.Count;
        if (ProductInfo.ProductType == ProductType.Server)
        {
            attachmentCount++;
        }
        ReportAttachment[] attachments = new ReportAttachment[attachmentCount];
        int attachedCount = 0;
        try
        {
            foreach (string key in usedIcons.Keys)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    images[key].Save(memoryStream, ImageFormat.Png);
                    // The bytes are copied into a new stream because the first stream is disposed
                    // at the end of the using block. The new stream stays open until the finally
                    // block.
                    attachments[attachedCount] = new ReportAttachment(new MemoryStream(memoryStream.ToArray()), key, "image/png");
                    attachedCount++;
                }
            }
            if (ProductInfo.ProductType == ProductType.Server)
            {
                using (MemoryStream memoryStream2 = new MemoryStream())
                {
                    images[headerImage].Save(memoryStream2, ImageFormat.Png);
                    attachments[attachedCount] = new ReportAttachment(new MemoryStream(memoryStream2.ToArray()), headerImage, "image/png");
                    attachedCount++;
                }
            }
            string subject = callForActionPrefix + ((ProductInfo.ProductType == ProductType.Server) ? Caption : (Caption + " (" + ProductInfo.SPEInstanceID + ")"));
            handle.Instance.MessageSend(recipient, subject, string.Empty, reportHtml, null, attachments);
        }
        finally
        {
            // Disposes only the streams that were actually created, so an exception part-way
            // through the loop does not reach unfilled slots.
            for (int i = 0; i < attachedCount; i++)
            {
                attachments[i].ContentStream.Dispose();
            }
        }
    }

    /// <summary>
    /// The result is placed at the start of a style attribute, so every branch ends with a
    /// semicolon. None gives the plain text colour; the other states give bold text in their
    /// colour.
    /// </summary>
    private static string StateToCss(RowState state)
    {
        if (state == RowState.None)
        {
            return fontColor;
        }
        StringBuilder css = new StringBuilder();
        css.Append("font-weight: bold;");
        switch (state)
        {
            case RowState.OK:
                css.Append("color: green;");
                break;
            case RowState.Error:
                css.Append("color: red;");
                break;
            case RowState.Warning:
                css.Append("color: #ffbb00;");
                break;
        }
        return css.ToString();
    }

    /// <summary>
    /// Each row gets five columns: name, the three counts, and the last start time in the general
    /// "G" format of the current culture. The sixth, result cell is added during rendering from
    /// State. Rows follow the dictionary's enumeration order.
    /// </summary>
    private static void AppendResultsToItem(ReportSection item, Dictionary<long, WorkerResultSummary> dict)
    {
        foreach (WorkerResultSummary value in dict.Values)
        {
            item.AddRow(value.Name, value.Successful.ToString(), value.Warning.ToString(), value.Failed.ToString(), $"{value.LastExecutionStart:G}").State = value.State;
        }
    }

    /// <summary>
    /// Warnings and cancellations become Warning. None, Failed, CompletedWithErrors, Disconnected
    /// and ThreadAbort become Error, and anything else, such as Succeeded, becomes OK.
    /// </summary>
    private static RowState WorkerResultToState(ManagedWorkerResultType result)
    {
        switch (result)
        {
            case ManagedWorkerResultType.CompletedWithWarnings:
            case ManagedWorkerResultType.Cancelled:
                return RowState.Warning;
            case ManagedWorkerResultType.None:
            case ManagedWorkerResultType.Failed:
            case ManagedWorkerResultType.CompletedWithErrors:
            case ManagedWorkerResultType.Disconnected:
            case ManagedWorkerResultType.ThreadAbort:
                return RowState.Error;
            default:
                return RowState.OK;
        }
    }

    /// <summary>
    /// Renders the two sections side by side and reads Columns[0] and Columns[1] of every row, so
    /// each row here needs at least two columns. The one-column message rows use their own renderer
    /// for that reason. Captions are inserted as given, while row text has already been escaped by
    /// ReportRow.
    /// </summary>
    private static string RenderTwoColumnSection(ReportSection left, ReportSection right)
    {
        ReportSection[] sections = new ReportSection[2] { left, right };
        StringBuilder html = new StringBuilder();
        html.Append("\r\n                    <table style=\"border-collapse: collapse;font-size: 14px;margin: 10px 10px 0 10px;width: 100%;\">\r\n                      <tr style=\"font-size: 14px;vertical-align: top;\">");
        for (int i = 0; i < 2; i++)
        {
            html.Append("\r\n                        <td style=\"color: #5a5a5a;font-family: 'Source Sans Pro',sans-serif;font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;width: 50%;margin-" + ((i == 0) ? "right" : "left") + ": 10px;\">\r\n                          <div style=\"color: #e65f1e;border-bottom: 1px solid #ebebeb;font-size: 18px;padding: 0 3px 0 3px;margin-bottom: 4px;line-height: 36px;height: 30px;margin-right: 20px;\">" + sections[i].Caption + "</div>\r\n                          <table style=\"border-collapse: collapse;\">");
            ReportSection reportItem = sections[i];
            foreach (ReportRow row in reportItem.Rows)
            {
                html.Append("\r\n                            <tr style=\"font-size: 14px;vertical-align: top;\">\r\n                              <td style=\"color: #5a5a5a;font-family: 'Source Sans Pro',sans-serif;font-size: 14px;text-align: left;vertical-align: top;line-height: 21px;padding-bottom:0;max-width: 270px;overflow: hidden;white-space: nowrap;padding-right: 50px;\">" + row.Columns[0] + "</td>\r\n                              <td style=\"" + StateToCss(row.State) + "font-family: 'Source Sans Pro',sans-serif;font-size: 14px;text-align: left;vertical-align: top;line-height: 21px;padding-bottom:0;\">" + row.Columns[1] + "</td>\r\n                            </tr>");
            }
            html.Append("\r\n                          </table>\r\n                        </td>");
        }
        html.Append("\r\n                      </tr>\r\n                    </table>");
        return html.ToString();
    }

    /// <summary>
    /// An instance method because it records each icon it references in usedIcons; without that,
    /// Send would not attach the image and the cid reference would not resolve. Rows in state None
    /// get no icon.
    /// </summary>
    private string RenderDashboardMessages(ReportSection item)
    {
        StringBuilder html = new StringBuilder();
        html.Append("\r\n                    <table style=\"border-collapse: collapse;font-size: 14px;margin: 10px 10px 0 10px;width: 100%;\">\r\n                      <tr style=\"font-size: 14px;line-height: 21px;vertical-align: top;\">\r\n                        <td style=\"color: #5a5a5a;font-family: 'Source Sans Pro',sans-serif;line-height: 21px;text-align: left;vertical-align: top;font-size: 14px;\">\r\n                          <div style=\"color: #e65f1e;border-bottom: 1px solid #ebebeb;font-size: 18px;padding: 0 3px 0 3px;margin-bottom: 4px;line-height: 36px;height: 30px;\">" + item.Caption + "</div>\r\n                          <div>");
        foreach (ReportRow row in item.Rows)
        {
            string text = "";
            switch (row.State)
            {
                case RowState.OK:
                    text = "<img alt=\"\" src=\"cid:info.png\" style=\"vertical-align: text-bottom;height: 16px;width: 16px;margin-right: -5px;\" class=\"infoIcon\">";
                    usedIcons["info.png"] = true;
                    break;
                case RowState.Error:
                    text = "<img alt=\"\" src=\"cid:error.png\" style=\"vertical-align: text-bottom;height: 16px;width: 16px;margin-right: -5px;\" class=\"errorIcon\">";
                    usedIcons["error.png"] = true;
                    break;
                case RowState.Warning:
                    text = "<img alt=\"\" src=\"cid:warning.png\" style=\"vertical-align: text-bottom;height: 16px;width: 16px;margin-right: -5px;\" class=\"warningIcon\">";
                    usedIcons["warning.png"] = true;
                    break;
            }
            html.Append("\r\n                            <div>\r\n                              <div style=\"padding: 4px 10px 6px 4px;white-space: nowrap;padding-right: 50px;line-height: normal;vertical-align: top;font-size: 14px;\">" + text + "\r\n                                &nbsp; " + row.Columns[0] + "\r\n                              </div>\r\n                            </div>");
        }
        html.Append("\r\n                          </div>\r\n                        </td>\r\n                      </tr>\r\n                    </table>");
        return html.ToString();
    }

    /// <summary>
    /// Adds an optional notice row, a header row from dataTableHeaders, and then one table row per
    /// section row. Data cells take their alignment from the header at the same index. A final
    /// result cell adds text and colour from the row state, using the last header's alignment. A
    /// Warning row shows the warning text in bold yellow, centred; None shows the cancelled text.
    /// </summary>
    private string RenderSingleColumnSection(ReportSection section, string message = null)
    {
        StringBuilder html = new StringBuilder();
        html.Append("\r\n                    <table style=\"border-collapse: collapse;font-size: 14px;margin: 10px 10px 0 10px;width: 100%;\">\r\n                      <tr style=\"font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;\">\r\n                        <td style=\"color: #5a5a5a;font-family: 'Source Sans Pro',sans-serif;font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;\">\r\n                          <div style=\"color: #e65f1e;border-bottom: 1px solid #ebebeb;font-size: 18px;padding: 0 3px 0 3px;margin-bottom: 4px;line-height: 36px;height: 30px;\">\r\n                            " + section.Caption + " <span style=\"font-size: 12px;\">(" + dateRangeLabel + ")</span>\r\n                          </div>");
        if (message != null)
        {
            html.Append("\r\n                          <table style=\"border-collapse: collapse;\">\r\n                            <tr style=\"color: #5a5a5a;font-family: 'Source Sans Pro',sans-serif;font-size: 14px;text-align: left;line-height: 21px;vertical-align: top;\">\r\n                              <td style=\"color: #5a5a5a;font-family: 'Source Sans Pro',sans-serif;text-align: left;vertical-align: top;font-size: 12px;line-height: 16px;padding-bottom: 10px;\">\r\n                                " + message + "\r\n                              </td>\r\n                            </tr>\r\n                          </table>");
        }
        html.Append("\r\n                          <table style=\"border-collapse: collapse;width: 100%;\">\r\n                            <tr style=\"vertical-align: top;mso-line-height-alt: 22px;line-height: 22px;\">");
        foreach (DataTableHeader header in dataTableHeaders)
        {
            html.Append($"\r\n                              <th style=\"{dataTableThCSS}text-align: {header.Orientation.ToString().ToLower()};width: {header.WidthPercent}%;\">{header.Caption}</th>");
        }
        html.Append("\r\n                            </tr>");
        foreach (ReportRow row in section.Rows)
        {
            html.Append("\r\n                            <tr style=\"font-size: 14px;text-align: left;line-height: 21px;vertical-align: top;\">");
            for (int j = 0; j < row.Columns.Count; j++)
            {
                html.Append("\r\n                              <td style=\"color: #5a5a5a;font-family: 'Source Sans Pro',sans-serif;font-size: 14px;line-height: 21px;vertical-align: top;text-align: " + dataTableHeaders[j].Orientation.ToString().ToLower() + ";padding: 1px 8px;\">" + row.Columns[j] + "</td>");
            }
            string text;
            switch (row.State)
            {
                case RowState.OK:
                    text = SR.StatusReportResultSucceeded;
                    break;
                case RowState.Error:
                    text = SR.StatusReportResultFailed;
                    break;
                case RowState.Warning:
                    text = SR.StatusReportResultWarning;
                    break;
                default:
                    text = SR.StatusReportResultCancelled;
                    break;
            }
            DataTableHeader lastHeader = dataTableHeaders[dataTableHeaders.Count - 1];
            html.Append("\r\n                              <td style=\"" + StateToCss(row.State) + "font-family: 'Source Sans Pro',sans-serif;font-size: 14px;line-height: 21px;vertical-align: top;text-align: " + lastHeader.Orientation.ToString().ToLower() + ";padding: 0 8px;\">" + text + "</td>");
            html.Append("\r\n                            </tr>");
        }
        html.Append("\r\n                          </table>\r\n                        </td>\r\n                      </tr>\r\n                    </table>");
        return html.ToString();
    }

    /// <summary>
    /// Both headers leave their tables and body open; RenderFooter closes them and chooses its
    /// variant by the same product check, so the two always match.
    /// </summary>
    private string RenderHeader()
    {
        if (ProductInfo.ProductType != ProductType.Server)
        {
            return RenderHeaderCloud();
        }
        return RenderHeaderServer();
    }

    private string RenderHeaderServer()
    {
        return "<!DOCTYPE html>\r\n<html>\r\n\r\n<head>\r\n  <meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">\r\n  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\r\n  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1, maximum-scale=1\">\r\n</head>\r\n\r\n<body style=\"font-family: 'Source Sans Pro',sans-serif;background-color: #dfdfdf;padding: 15px;margin: 0;font-size: 1px;mso-line-height-alt: 0;line-height: 0;mso-margin-top-alt: 1px;\">\r\n  <table style=\"border-collapse: collapse;color: #5a5a5a;font-size: 14px;-ms-text-size-adjust: 100%;-webkit-text-size-adjust: 100%;width: 100%\">\r\n    <tr style=\"font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;\">\r\n      <td></td>\r\n      <td style=\"color: #5a5a5a;font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;width: 960px;min-width: 520px;border: 1px solid #5a5a5a;padding: 20px;background: #ffffff;\">\r\n        <table style=\"border-collapse: collapse;\">\r\n          <tr style=\"font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;\">\r\n            <td style=\"color: #5a5a5a;font-size: 14px;line-height: 21px;vertical-align: middle;\">\r\n              <div style=\"border-bottom: 2px solid #ebebeb; margin-bottom: 10px; width: 100%; mso-line-height-alt: 18px; mso-margin-top-alt: 18px; padding-bottom: 10px\">\r\n              <table style=\"border-collapse: collapse;width: 100%\">\r\n                <tr>\r\n                  <td style=\"height: 72px; vertical-align: middle;\">\r\n                    <img src=\"cid:ms-header.png\" class=\"headerImage\">\r\n                  </td>\r\n                  <td style=\"width: 100%; text-align: center; vertical-align: middle; font-weight: 300; font-size: 32px; font-family: 'Source Sans Pro',sans-serif;color: #5a5a5a;\">\r\n                    " + Caption + "\r\n                  </td>\r\n                </tr>\r\n              </table>\r\n              </div>\r\n              <table style=\"border-collapse: collapse;line-height: 21px;text-align: left;vertical-align: top;height: auto;margin: 0 20px 20px 0;\">\r\n                <tr style=\"font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;\">\r\n                  <td style=\"color: #5a5a5a;font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;\">";
    }

    private string RenderHeaderCloud()
    {
        return "<!DOCTYPE html>\r\n<html>\r\n\r\n<head>\r\n  <meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">\r\n  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\r\n  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1, maximum-scale=1\">\r\n</head>\r\n\r\n<body style=\"font-family: 'Source Sans Pro',sans-serif;background-color: #dfdfdf;padding: 15px;margin: 0;font-size: 1px;mso-line-height-alt: 0;line-height: 0;mso-margin-top-alt: 1px;\">\r\n  <table style=\"border-collapse: collapse;color: #5a5a5a;font-size: 14px;-ms-text-size-adjust: 100%;-webkit-text-size-adjust: 100%;width: 100%\">\r\n    <tr style=\"font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;\">\r\n      <td></td>\r\n      <td style=\"color: #5a5a5a;font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;width: 960px;min-width: 520px;border: 1px solid #5a5a5a;padding: 20px;background: #ffffff;\">\r\n        <table style=\"border-collapse: collapse;\">\r\n          <tr style=\"font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;\">\r\n            <td style=\"color: #5a5a5a;font-size: 14px;line-height: 21px;vertical-align: middle;\">\r\n              <table style=\"border-collapse: collapse;width: 100%;border-bottom: 2px solid #ebebeb;\">\r\n                <tr>\r\n                  <td style=\"height: 82px;text-align: center;vertical-align: middle;font-weight: 300;font-size:32px;padding-bottom:16px;font-family: 'Source Sans Pro',sans-serif;color: #5a5a5a;\">\r\n                    " + Caption + "\r\n                  </td>\r\n                </tr>\r\n              </table>\r\n              <table style=\"border-collapse: collapse;line-height: 21px;text-align: left;vertical-align: top;height: auto;margin: 0 20px 20px 0;\">\r\n                <tr style=\"font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;\">\r\n                  <td style=\"color: #5a5a5a;font-size: 14px;line-height: 21px;text-align: left;vertical-align: top;\">";
    }

    private static string RenderFooter()
    {
        if (ProductInfo.ProductType != ProductType.Server)
        {
            return RenderFooterCloud();
        }
        return RenderFooterServer();
    }

    private static string RenderFooterServer()
    {
        return "\r\n                  </td>\r\n                </tr>\r\n              </table>\r\n              <div style=\"height: 30px;border-top: 1px solid #e5e5e5;margin: 5px;color: #999999;mso-line-height-alt: 18px;mso-margin-top-alt: 18px;line-height: 18px;font-size: 11px;\">\r\n                <div style=\"text-align: left;\">\r\n                  <span style=\"font-size: 11px;mso-line-height-alt: 18px;line-height: 18px;mso-margin-top-alt: 18px;color: #5a5a5a;text-align: left;vertical-align: top;font-family: 'Source Sans Pro',sans-serif;\">&copy; RalviRio Software GmbH</span>\r\n                </div>\r\n              </div>\r\n            </td>\r\n          </tr>\r\n        </table>\r\n      </td>\r\n      <td></td>\r\n    </tr>\r\n  </table>\r\n</body>\r\n</html>";
    }

    private static string RenderFooterCloud()
    {
        return "\r\n                  </td>\r\n                </tr>\r\n              </table>\r\n              <div style=\"height: 30px;border-top: 1px solid #e5e5e5;margin: 5px;color: #999999;mso-line-height-alt: 18px;mso-margin-top-alt: 18px;line-height: 18px;font-size: 11px;\">\r\n                <div style=\"text-align: left;\">\r\n                  <span style=\"font-size: 11px;mso-line-height-alt: 18px;line-height: 18px;mso-margin-top-alt: 18px;color: #5a5a5a;text-align: left;vertical-align: top;font-family: 'Source Sans Pro',sans-serif;\">&nbsp;</span>\r\n                </div>\r\n              </div>\r\n            </td>\r\n          </tr>\r\n        </table>\r\n      </td>\r\n      <td></td>\r\n    </tr>\r\n  </table>\r\n</body>\r\n</html>";
    }

    private static string EscapeAndObfuscate(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        return HttpUtility.HtmlEncode(text).Replace("@", "<img style=\"display: none;\" />@");
    }

    /// <summary>
    /// Returns true when some archiving profile (type 'I' or 'B', with a name and an id) has only
    /// Failed results in the list, or when some job has only Failed results. A profile with Failed
    /// and Failed triggers it; Failed and Succeeded does not. Jobs are grouped here without the
    /// completion-time and name filter that CollectJobResults applies.
    /// </summary>
    private static bool CallForAction(WorkerResultList workerResultList, JobResultList jobResultList)
    {
        IEnumerable<WorkerResult> failedProfiles = from r in workerResultList
                                                   where r.ProfileName != null && r.ProfileID.HasValue && (r.Type == 'I' || r.Type == 'B')
                                                   group r by r.ProfileID.Value into resultsPerProfile
                                                   where !resultsPerProfile.Any((WorkerResult r) => r.Result != ManagedWorkerResultType.Failed)
                                                   select resultsPerProfile.First();
        if (failedProfiles.Any())
        {
            return true;
        }
        IEnumerable<JobResult> failedJobs = from j in jobResultList
                                            group j by j.JobID into resultsPerJob
                                            where !resultsPerJob.Any((JobResult r) => r.Result != ManagedWorkerResultType.Failed)
                                            select resultsPerJob.First();
        if (failedJobs.Any())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Columns are escaped once, when the row is built. Later edits to Columns, as in
    /// CollectArchiveInfo, are inserted into the markup unescaped.
    /// </summary>
    private class ReportRow
    {
        public RowState State;

        public List<string> Columns = new List<string>();

        public ReportRow(params string[] cols)
        {
            foreach (string col in cols)
            {
                Columns.Add(EscapeAndObfuscate(col));
            }
        }
    }

    private class ReportSection
    {
        public string Caption;

        public List<ReportRow> Rows = new List<ReportRow>();

        public ReportSection(string caption)
        {
            Caption = caption;
        }

        public ReportRow AddRow(params string[] cols)
        {
            ReportRow row = new ReportRow(cols);
            Rows.Add(row);
            return row;
        }
    }

    /// <summary>
    /// Per-profile or per-job totals plus the state and times of the latest completed run; internal
    /// so that TallyResult can accept it.
    /// </summary>
    internal class WorkerResultSummary
    {
        public int Successful;

        public int Warning;

        public int Failed;

        public DateTime LastExecutionStart;

        public DateTime LastExecutionEnd;

        public RowState State;

        public string Name;
    }

    /// <summary>
    /// Orientation names are lower-cased straight into CSS text-align values (left, center, right).
    /// </summary>
    private struct DataTableHeader
    {
        public string Caption;

        public int WidthPercent;

        public TextOrientation Orientation;

        public DataTableHeader(string caption, int widthPercent, TextOrientation orientation)
        {
            Caption = caption;
            WidthPercent = widthPercent;
            Orientation = orientation;
        }

        public enum TextOrientation
        {
            Left = 0,
            Center = 1,
            Right = 2
        }
    }

    /// <summary>
    /// None is the default for rows that are not flagged and renders in plain text, with no icon
    /// and, in statistics tables, the cancelled result text.
    /// </summary>
    internal enum RowState
    {
        None = 0,
        Error = 1,
        Warning = 2,
        OK = 3
    }
}
