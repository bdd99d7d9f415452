/*
 * Builds the client's start page: a header with product logo, version and an editable personal
 * name, a column of quick-access buttons, and a dashboard of status groups. Initialize picks which
 * buttons to show from the host's available pages and the user's rights, then stacks them in that
 * order. Once the page is shown, RefreshDashboard either fetches server data on a background
 * thread for admins or fills local machine info for other users. Results are marshalled back to
 * the UI thread, and stale fetches are discarded. Home edition dashboards also load an
 * advertisement banner once per process, and the banner is cached in static fields for later
 * instances.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Client.Home;
using RalviRio.Controls.Dashboard;
using RalviRio.Core;
using RalviRio.Resources;
using RalviRio.Client.AdminTools;
using System.Linq;
using System.Net;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace RalviRio.Client
{
    using DashboardMessage = RalviRio.Controls.Dashboard.DashboardMessage;
    /// <summary>
    /// Start page hosted by an IPageHost, which supplies navigation, the status bar and restarts.
    /// It implements IPageNotify so finished background work can trigger a dashboard reload.
    /// </summary>
    public class StartPage : RalviRio.Controls.MSUserControl, IHomepage, IPage2, IPage, IPageNotify
    {
        /// <summary>
        /// Click handlers for dashboard rows and messages, created once in the constructor. Some
        /// are only created for certain product types, so the others stay null and the row or
        /// message that uses them gets no handler.
        /// </summary>
        private EventHandler _goAbout;
        private EventHandler _goActiveSessions;
        private EventHandler _goComplianceGeneral;
        private EventHandler _goAuditing;
        private EventHandler _goArchive;
        private EventHandler _goJobs;
        private EventHandler _goExportBackup;
        private EventHandler _goStorageLocations;
        private EventHandler _goFullTextSearch;
        private EventHandler _goHomeGeneral;
        private EventHandler _goLicenseManager;
        private EventHandler _goSmtpSettings;
        private EventHandler _goDirectoryServices;
        private EventHandler _goOnlineHelpBackup;
        private EventHandler _goOnlineHelpSafeMode;
        private EventHandler _goOnlineHelpServerConfig;
        private EventHandler _goOnlineHelpArchiveInout;
        private EventHandler _goEWSConversion;
        /// <summary>
        /// True while the name text box is shown in place of the name label. It is set by
        /// lblUserName_Click, cleared by FinishEdtUserName and read by UpdateUI.
        /// </summary>
        private bool _editUserName;
        /// <summary>
        /// Set by the hosting code through Host. Initialize and every navigation handler go through
        /// it, so it must be assigned before they run.
        /// </summary>
        private IPageHost host;

        /// <summary>
        /// The most recent dashboard fetch thread. Each thread receives itself as its start
        /// argument, so the UI callback can compare it with this field and drop results from any
        /// fetch that a newer RefreshDashboard has replaced.
        /// </summary>
        private Thread _currentDashboardGetInfoThread;
        /// <summary>
        /// Static, so it is shared by every StartPage instance. It is set before the download
        /// thread starts, so later Home dashboards do not start a second download, even if the
        /// first one fails.
        /// </summary>
        private static volatile bool adBannerDefinitionFetched = false;  // some protection against doing this more than once
        /// <summary>
        /// The banner picked by the download thread, cached for the process so later Home
        /// dashboards can show it without downloading again.
        /// </summary>
        private static AdBanner currentAdBanner = null;
        /// <summary>
        /// The downloaded banner image, cached together with currentAdBanner. Both must be non-null
        /// before a dashboard adds the banner from the cache.
        /// </summary>
        private static Image bannerImage = null;
        /// <summary>
        /// Per-instance guard, reset whenever the Home dashboard is rebuilt. Both the UI-thread
        /// builder and the download callback check and set it, so at most one banner group is added
        /// to the current dashboard.
        /// </summary>
        private volatile bool adBannerAdded = false;                     // extra protection against allowing banners to be added redundantly (e.g. when there's a fast connection after slow dashboard loading)

        /// <summary>
        /// One shared generator for picking a random banner from the downloaded list.
        /// </summary>
        private static readonly Random rnd = new Random();

        public StartPage()
        {
            this.InitializeComponent();

            // Resource texts are applied after the designer has created the controls they target.
            this.localizer.Execute(GetType().Assembly);

            // In the UI self-test context the constructor stops here. No handlers are created, the
            // header paint handler is not attached and the body layout is left as designed.
            if (UiSelfTest.__UISelfTestContext)
            {
                return;
            }

            this._goAbout = this.CreateEventHandler(WellKnownPage.About);
            this._goActiveSessions = this.CreateEventHandler(WellKnownPage.ActiveSessions);
            this._goComplianceGeneral = this.CreateEventHandler(WellKnownPage.ComplianceGeneral);
            this._goAuditing = this.CreateEventHandler(WellKnownPage.Auditing);
            this._goArchive = this.CreateEventHandler(WellKnownPage.Archive);
            this._goJobs = this.CreateEventHandler(WellKnownPage.Jobs);
            this._goExportBackup = this.CreateEventHandler(WellKnownPage.ExportBackup);

            // Server-only targets: storage, search, licensing, and four online help topics that
            // open in the browser through the string overload of CreateEventHandler.
            if (ClientContext.Current.ProductType == ProductType.Server)
            {
                this._goStorageLocations = this.CreateEventHandler(WellKnownPage.StorageLocations);
                this._goFullTextSearch = this.CreateEventHandler(WellKnownPage.FullTextSearch);
                this._goLicenseManager = this.CreateEventHandler(WellKnownPage.LicenseManager);
                this._goOnlineHelpBackup = this.CreateEventHandler("help", "bkup_integrated");
                this._goOnlineHelpSafeMode = this.CreateEventHandler("help", "tech_safemode");
                this._goOnlineHelpServerConfig = this.CreateEventHandler("help", "tech_config");
                this._goOnlineHelpArchiveInout = this.CreateEventHandler("help", "arch_inout");
            }

            // The EWS conversion handler opens a dialog instead of navigating, and it exists for
            // Server and ServiceProviderEdition.
            if (ClientContext.Current.ProductType == ProductType.Server || ClientContext.Current.ProductType == ProductType.ServiceProviderEdition)
            {
                this._goEWSConversion = this.CreateEWSConversionEventHandler();
            }

            if (ClientContext.Current.ProductType == ProductType.Home)
            {
                this._goHomeGeneral = this.CreateEventHandler(WellKnownPage.HomeGeneral);
            }

            // SMTP and directory services handlers exist for every product type except Home.
            if (ClientContext.Current.ProductType != ProductType.Home)
            {
                this._goSmtpSettings = this.CreateEventHandler(WellKnownPage.SmtpSettings);
                this._goDirectoryServices = this.CreateEventHandler(WellKnownPage.DirectoryServices);
            }

            // Branded mode is chosen when any one of the three branding values is set. The header
            // is then 95 logical pixels tall and the version panel is hidden; otherwise the header
            // is 160 pixels tall with the version panel shown. Both heights are scaled by
            // DpiScaler.
            if ((ProductInfo.ClientBranding.HeaderBackgroundColor != null) || (ProductInfo.ClientBranding.HeaderLeftImage != null) || (ProductInfo.ClientBranding.HeaderRightImage != null))
            {
                this.headerBackground.Paint += this.headerBackground_Paint_Branded;
                this.headerBackground.Size = new System.Drawing.Size(this.headerBackground.Width, DpiScaler.Apply(95));
                this.pnlVersion.Visible = false;
            }
            else
            {
                this.headerBackground.Paint += this.headerBackground_Paint;
                this.headerBackground.Size = new System.Drawing.Size(this.headerBackground.Width, DpiScaler.Apply(160));
                this.pnlVersion.Visible = true;
            }

            // The header height has just changed, so the body is moved to start at the header's
            // bottom and stretched to fill the rest of the control. For example, with the designer
            // height of 704 and an unscaled 160-pixel header, the body becomes 544 pixels tall.
            this.pnlBody.Location = new System.Drawing.Point(this.pnlBody.Location.X, this.headerBackground.Bottom);
            this.pnlBody.Size = new System.Drawing.Size(this.Width, this.Height - this.pnlBody.Location.Y);

            // Sets the initial name label, text box and visibility before any banner text exists.
            UpdateUI();

            // The designer placeholder texts are cleared here; PopulatePanelInfo fills both labels
            // once a dashboard is built.
            this.lblBannerInfo1.Text = "";
            this.lblBannerInfo0.Text = "";
        }

        #region MSPage interface implementation

        public PageOptions Options
        {
            get { return PageOptions.None; }
        }

        public IPageHost Host
        {
            get
            {
                return host;
            }
            set
            {
                host = value;
            }
        }

        /// <summary>
        /// Calling Initialize through IPage throws InvalidOperationException. This page is set up
        /// only through the overload that takes arguments.
        /// </summary>
        void IPage.Initialize()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Decides which quick-access buttons appear and in what order, lays them out, and sets the
        /// status bar text and product logo. The args array is not read.
        /// </summary>
        public void Initialize(object[] args)
        {
            if (ProductInfo.ClientBranding.ClientName == null)
            {
                this.Host.SetStatusBarText(MSEnv.AppCopyright);
            }
            else
            {
                this.Host.SetStatusBarText(null);
            }

            // Buttons are added in their display order from top to bottom. Buttons that are left
            // out keep Visible = false from the designer.
            List<LargeOptionButton> buttonsToDisplay = new List<LargeOptionButton>();

            if (this.Host.IsPageAvailable(WellKnownPage.Archive))
            {
                buttonsToDisplay.Add(this.btnGoImport);
            }
            if (this.Host.IsPageAvailable(WellKnownPage.Search))
            {
                buttonsToDisplay.Add(this.btnGoExtendedSearch);
            }
            if (this.Host.IsPageAvailable(WellKnownPage.ExportBackup))
            {
                buttonsToDisplay.Add(this.btnGoExport);
            }
            // Home adds backup and key-protection buttons. The key-protection label depends on
            // whether the store master key is already password-protected.
            if (ProductInfo.ProductType == ProductType.Home)
            {
                buttonsToDisplay.Add(this.btnCreateBackup);

                buttonsToDisplay.Add(this.btnHomeKeyProtection);

                if (ClientContext.Current.Intf.StoreMasterKeyIsPasswordProtected())
                {
                    btnHomeKeyProtection.Text = StringResources.HomeButtonChangePassword;
                }
                else
                {
                    btnHomeKeyProtection.Text = StringResources.HomeButtonActivatePassword;
                }
            }
            if (ClientContext.Current.UserInfo.IsAdmin)
            {
                buttonsToDisplay.Add(this.btnGoAdminTools);
            }

            // The password button needs integrated authentication and the ChangePassword right. It
            // also needs Server, or ServiceProviderEdition when the user is neither of the two
            // built-in account names checked here.
            if (ClientContext.Current.UserInfo.Auth == AuthenticationMode.Integrated && (ClientContext.Current.UserEffectiveRights & UserRights.ChangePassword) == UserRights.ChangePassword)
            {
                if (ProductInfo.ProductType == ProductType.Server || (ProductInfo.ProductType == ProductType.ServiceProviderEdition && !(ClientContext.Current.UserName == "$archiveadmin" || ClientContext.Current.UserName == "$sysadmin")))
                {
                    buttonsToDisplay.Add(this.btnManagePasswords);
                }
            }

            // Logout is offered only for standard authentication and never in Home.
            if (ClientContext.Current.UsedAuthentication == Authentication.AuthenticationMethod.Standard && ProductInfo.ProductType != ProductType.Home)
            {
                buttonsToDisplay.Add(this.btnLogout);
            }

            // reposition buttons in visible order
            Rectangle currentBounds = btnGoImport.Bounds;
            // Slot spacing comes from the designer gap between the first two buttons (104 − 50 =
            // 54 at design DPI). The first slot uses btnGoImport's bounds, so three chosen buttons
            // land at 50, 104 and 158, and their tab indexes run 0, 1, 2.
            int spacing = btnGoExtendedSearch.Top - btnGoImport.Top;
            int i = 0;
            foreach (LargeOptionButton btn in buttonsToDisplay)
            {
                btn.Bounds = currentBounds;
                btn.Visible = true;
                btn.TabIndex = i++;
                currentBounds = new System.Drawing.Rectangle(currentBounds.X, currentBounds.Y + spacing, currentBounds.Width, currentBounds.Height);
            }

            this.lblAssemblyDescription.Text = MSEnv.AppDescription;

            // Server and ServiceProviderEdition share one logo. Home picks a portable or normal
            // logo, and any other product type keeps the designer image.
            switch (ProductInfo.ProductType)
            {
                case ProductType.Home:
                    this.imgProductLogo.Image = PortableMode.IsPortable ? Images.StartPageProductLogoHomePortable : Images.StartPageProductLogoHome;
                    break;
                case ProductType.Server:
                    this.imgProductLogo.Image = Images.StartPageProductLogoServer;
                    break;
                case ProductType.ServiceProviderEdition:
                    this.imgProductLogo.Image = Images.StartPageProductLogoServer;
                    break;
            }
        }

        /// <summary>
        /// The dashboard is loaded only after the page is initialized and visible, not in
        /// Initialize.
        /// </summary>
        public void InitializedAndShown()
        {
            RefreshDashboard();
        }

        /// <summary>
        /// Closing is never blocked.
        /// </summary>
        public bool CloseQuery()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Opens the update-check page for the current version in the browser. The Server dashboard
        /// links to it when no update is reported.
        /// </summary>
        private void AdminCheckForUpdates(object sender, EventArgs e)
        {
            BrowserLauncher.OpenInWebBrowser(HomePageLinkBuilder.CreateHomePageGo("updatecheck", MSEnv.AppVersion).Product("RalviRio Server").ToUrlString(), false);
        }

        private void btnGoImport_Click(object sender, EventArgs e)
        {
            Host.OpenPage(WellKnownPage.Archive);
        }
        /// <summary>
        /// In Home the button opens the general settings page. Elsewhere it expands the admin tools
        /// folder in the navigation and then opens Users.
        /// </summary>
        private void btnGoAdminTools_Click(object sender, EventArgs e)
        {
            if (ProductInfo.ProductType == ProductType.Home)
            {
                Host.OpenPage(WellKnownPage.HomeGeneral);
                return;
            }
            Host.ExpandAll(WellKnownPage.AdminToolsRootFolder);
            Host.OpenPage(WellKnownPage.Users);
        }
        private void btnGoExtendedSearch_Click(object sender, EventArgs e)
        {
            Host.OpenPage(WellKnownPage.Search);
        }
        private void btnGoExport_Click(object sender, EventArgs e)
        {
            Host.OpenPage(WellKnownPage.ExportBackup);
        }

        /// <summary>
        /// Clears the dashboard and reloads it. Admins get a loading indicator and a background
        /// fetch; other users get local information built right away. It is called when the page is
        /// shown, on worker-completed notifications and after an EWS conversion.
        /// </summary>
        private void RefreshDashboard()
        {
            this.dashboard.Reset();
            if (ClientContext.Current.UserInfo.IsAdmin)
            {
                this.pnlLoadingDashboard.Show();
                // The thread is stored before it starts and is passed to itself as the argument. A
                // later refresh overwrites the field, so the older thread's callback sees a
                // mismatch and discards its data.
                this._currentDashboardGetInfoThread = new Thread(this.DashboardGetInfoThreadStart);
                // A background thread does not keep the process alive if the app exits during a
                // fetch.
                this._currentDashboardGetInfoThread.IsBackground = true;
                this._currentDashboardGetInfoThread.Start(this._currentDashboardGetInfoThread);
            }
            else
            {
                PopulateUserDashboard();
            }
        }

        /// <summary>
        /// Runs on the worker thread. All server calls happen here, and every UI change is passed
        /// to the UI thread through SynchronizeInvoke.
        /// </summary>
        private void DashboardGetInfoThreadStart(object thread)
        {
            // The outer catch swallows any exception that reaches this level, including any from
            // marshalling the callback, so the worker ends quietly.
            try
            {
                DashboardInfo info = null;
                Exception exception = null;
                long homeDiskSizeMB = 0;
                string homeBasePath = "";
                try
                {
                    // Requests data since local midnight seven days ago, converted to UTC. For
                    // example, on a Wednesday afternoon the start is the previous Wednesday at
                    // 00:00 local time.
                    info = ClientContext.Current.Intf.DashboardGetInfo(DateTime.Now.AddDays(-7).Date.ToUniversalTime());

                    if (ProductInfo.ProductType == ProductType.Home)
                    {
                        if (PortableMode.IsPortable)
                        {
                            homeBasePath = PortableMode.PortableBaseDirectory;
                        }
                        else
                        {
                            homeBasePath = ClientContext.Current.Intf.StoreGetPath();
                        }
                        // Converts bytes to whole megabytes, rounding down and then adding one.
                        // For example, 1,572,864 bytes gives 1 + 1 = 2, and an empty directory
                        // shows 1.
                        homeDiskSizeMB = FileListing.GetDirectorySize(homeBasePath) / 1024 / 1024 + 1;
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged here, kept, and shown later on the UI thread rather
                    // than thrown on the worker.
                    Logger.Exception("DashboardGetInfoThreadStart", ex);
                    exception = ex;
                }

                ThreadFactory.SynchronizeInvoke(this, delegate
                {
                    if (this.IsDisposed)
                    {
                        // No-Op: Form killed before this could run
                        return;
                    }

                    if (this._currentDashboardGetInfoThread != thread)
                    {
                        // No-Op: This refresh is outdated, discard results
                        return;
                    }

                    // Clearing the field marks that no fetch is pending for this page.
                    this._currentDashboardGetInfoThread = null;

                    this.pnlLoadingDashboard.Hide();

                    // The loading panel is hidden first, so on error the user sees the message and
                    // an empty dashboard.
                    if (exception != null)
                    {
                        MessageDisplay.Exception(this, exception);
                        return;
                    }

                    if (ProductInfo.ProductType == ProductType.Home)
                    {
                        PopulateHomeDashboard(info, homeBasePath, homeDiskSizeMB);
                    }
                    else
                    {
                        PopulateAdminDashboard(info);
                    }
                });
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Rebuilds the admin dashboard in a fixed order: General, Archive, Messages, Compliance,
        /// Activity, then License unless the edition is ServiceProviderEdition. Layout is suspended
        /// while rows are added and resumed at the end.
        /// </summary>
        private void PopulateAdminDashboard(DashboardInfo info)
        {
            this.pnlLoadingDashboard.Hide();
            this.dashboard.Reset();
            this.dashboard.SuspendLayout();

            // A non-negative message count makes the banner show both the archived count and the
            // version.
            this.PopulatePanelInfo(info.ArchiveTotalMessageCount);

            #region General

            DashboardGroup group = this.dashboard.AddGroup(SRDashboard.ServerDesc);
            // Server name, OS, processor and memory rows appear only when the service reported
            // them.
            if (info.ServerInformationAvailable)
            {
                group.AddRow(SRDashboard.ServerNameDesc, info.ServerName);
                group.AddRow(SRDashboard.ServerOperatingSystemDesc, info.ServerOperatingSystem);
                group.AddRow(SRDashboard.ServerProcessorAndMemoryDesc, info.ServerProcessor + " / " + FileSizeFormatter.FormatSize(info.ServerTotalPhysicalMemory, 2));
            }

            // Version strings with links

            List<DashboardTextRow.TextElement> serviceVersionElements = new List<DashboardTextRow.TextElement>();
            // The service version row carries version, bitness and build date, and clicking it
            // opens About.
            serviceVersionElements.Add(new DashboardTextRow.TextElement(String.Format(SRDashboard.ServerServiceVersion, info.ServiceVersion, info.ServiceBitness, info.ServiceBuildDate.ToShortDateString()), this._goAbout, false));
            List<DashboardTextRow.TextElement> appVersionElements = new List<DashboardTextRow.TextElement>();
            List<DashboardTextRow.TextElement> updateMessageElements = new List<DashboardTextRow.TextElement>();
            List<DashboardTextRow.TextElement> updateActionElements = new List<DashboardTextRow.TextElement>();
            // Update information is shown only for Server. ServiceProviderEdition gets the plain
            // service version row.
            if (ClientContext.Current.ProductType == ProductType.Server)
            {
                // Any value other than No means an update exists. That adds an available-version
                // row, a contract notice when an extension is required, and one action row with
                // each link whose URL is not empty. With No, a check-for-updates link is appended
                // to the version row instead.
                if (info.UpdateAvailable != YesNoContract.No)
                {
                    appVersionElements.Add(new DashboardTextRow.TextElement(String.Format(SRDashboard.HomeGeneralVersion, info.UpdateVersion, info.UpdateBuildDate.ToShortDateString()), null, false));
                    if (info.UpdateAvailable == YesNoContract.ContractExtensionRequired)
                    {
                        updateMessageElements.Add(new DashboardTextRow.TextElement(SRDashboard.GeneralUpdateAvailableContractExtensionRequired, null, false));
                    }
                    if (!String.IsNullOrEmpty(info.UpdateDownloadUrl))
                    {
                        updateActionElements.Add(new DashboardTextRow.TextElement(SRDashboard.GeneralUpdateAvailableDownload, delegate { BrowserLauncher.OpenInWebBrowser(info.UpdateDownloadUrl, false); }, true));
                    }
                    if (!String.IsNullOrEmpty(info.UpdateChangelogUrl))
                    {
                        updateActionElements.Add(new DashboardTextRow.TextElement(SRDashboard.GeneralUpdateAvailableChangeLog, delegate { BrowserLauncher.OpenInWebBrowser(info.UpdateChangelogUrl, false); }, true));
                    }
                    if (!String.IsNullOrEmpty(info.UpdateNoticesUrl))
                    {
                        updateActionElements.Add(new DashboardTextRow.TextElement(SRDashboard.GeneralUpdateAvailableUpdateNotices, delegate { BrowserLauncher.OpenInWebBrowser(info.UpdateNoticesUrl, false); }, true));
                    }
                }
                else
                {
                    serviceVersionElements.Add(new DashboardTextRow.TextElement(SRDashboard.GeneralVersionCheckForUpdates, this.AdminCheckForUpdates, true));
                }
            }
            // Rows are added only for non-empty element lists. The follow-up rows have empty
            // labels so they read as part of the update block.
            group.AddControl(new DashboardTextRow(this.dashboard.Context, SRDashboard.ServerServiceVersionDesc, this._goAbout, serviceVersionElements));
            if (appVersionElements.Count > 0)
            {
                group.AddControl(new DashboardTextRow(this.dashboard.Context, SRDashboard.GeneralUpdateAvailableDesc, null, appVersionElements));
            }
            if (updateMessageElements.Count > 0)
            {
                group.AddControl(new DashboardTextRow(this.dashboard.Context, "", null, updateMessageElements));
            }
            if (updateActionElements.Count > 0)
            {
                group.AddControl(new DashboardTextRow(this.dashboard.Context, "", null, updateActionElements));
            }

            #endregion

            #region Archive

            group = this.dashboard.AddGroup(SRDashboard.ArchiveDesc);
            group.AddRow(SRDashboard.ArchiveTotalSizeDesc, SRDashboard.ArchiveTotalSize(info.ArchiveTotalMessageCount), this._goStorageLocations);
            if (info.ArchiveFileGroupInformationAvailable)
            {
                group.AddRow(SRDashboard.ArchiveFileGroupCountDesc, info.ArchiveFileGroupCount.ToString("N0"), this._goStorageLocations);
                if (info.ArchiveCurrentFileGroupLocation != null)
                {
                    // Only the last path segment is shown. For example, "D:\Archive\FG3" gives
                    // "FG3". A path ending in a separator, or one without any separator, is shown
                    // whole.
                    string name = info.ArchiveCurrentFileGroupLocation;
                    int index = name.LastIndexOfAny(new char[] { '\\', '/' });
                    if (index != -1 && index != name.Length - 1)
                    {
                        name = name.Substring(index + 1);
                    }
                    group.AddRow(SRDashboard.ArchiveCurrentFileGroupDesc, name, this._goStorageLocations);
                }
            }

            #endregion

            #region Messages

            // Adds the Messages group only when the list has entries.
            this.InternalPopulateUserMessages(info.Messages);

            #endregion

            #region Compliance

            group = this.dashboard.AddGroup(SRDashboard.ComplianceDesc);
            // The flag is inverted here: a blocked admin preview is shown as Disabled.
            group.AddRow(SRDashboard.ComplianceAdminPreviewEnabledDesc, info.ComplianceAdminPreviewBlocked ? SRDashboard.Disabled : SRDashboard.Enabled, this._goComplianceGeneral);
            group.AddRow(SRDashboard.ComplianceRetentionPoliciesDesc, SRDashboard.ComplianceRetentionPoliciesStatistics(info.ComplianceRetentionPoliciesCount, info.ComplianceRetentionPoliciesEnabledCount, info.ComplianceRetentionPoliciesAutomaticDeletionCount), this._goComplianceGeneral);
            group.AddRow(SRDashboard.ComplianceLegalHoldDesc, info.ComplianceGlobalLegalHoldEnabled ? SRDashboard.Enabled : SRDashboard.Disabled, this._goComplianceGeneral);
            group.AddRow(SRDashboard.ComplianceAuditingDesc, String.Format(SRDashboard.ComplianceAuditing, info.ComplianceAuditEventTypesEnabled, info.ComplianceAuditEventTypesTotal), this._goAuditing);
            // ServiceProviderEdition shows archive-admin access without a click target; other
            // editions show the password policy row linked to compliance settings.
            if (ClientContext.Current.ProductType == ProductType.ServiceProviderEdition)
            {
                group.AddRow(SRDashboard.ComplianceArchiveAdminAccessEnabledDesc, info.ComplianceArchiveAdminAccessEnabled ? SRDashboard.Enabled : SRDashboard.Disabled);
            }
            else
            {
                group.AddRow(SRDashboard.CompliancePasswordPolicyEnabledDesc, info.CompliancePasswordPolicyEnabled ? SRDashboard.Enabled : SRDashboard.Disabled, this._goComplianceGeneral);
            }

            #endregion

            #region Activity

            group = this.dashboard.AddGroup(SRDashboard.ActivityDesc);
            group.AddRow(SRDashboard.ActivityLoggedOnUserCountDesc, info.ActivityLoggedOnUserCount.ToString("N0"), this._goActiveSessions);

            #endregion

            #region License

            if (ClientContext.Current.ProductType != ProductType.ServiceProviderEdition)
            {
                LicenseInfo validLicense = ClientContext.Current.ValidLicense;
                group = this.dashboard.AddGroup(SRDashboard.LicenseDesc);
                if (validLicense != null)
                {
                    // A null customer name becomes empty, and a limited trial appends the trial
                    // marker. Trim removes the leading space that the marker would leave when
                    // there is no name.
                    string licenseeName = validLicense.CustomerName ?? String.Empty;
                    if (validLicense.EffectiveIsLimitedTrial)
                    {
                        licenseeName = licenseeName + " " + SRDashboard.LicenseLicensedToTrial;
                    }
                    group.AddRow(SRDashboard.LicenseLicensedToDesc, licenseeName.Trim(), this._goLicenseManager);
                    if (validLicense.ValidTo != null)
                    {
                        // Days left are rounded up, so 2.3 days gives 3 and half a day past expiry
                        // gives 0. The bar uses a 30-day scale: 3 days left gives (27 × 100) / 30
                        // = 90.
                        int daysUntilExpiry = (int)Math.Ceiling(((DateTime)validLicense.ValidTo - DateTime.Now).TotalDays);
                        bool expiringSoon = daysUntilExpiry <= Constants.SoonExpiringDaysLicense;
                        int bar = ((30 - daysUntilExpiry) * 100) / 30;
                        group.AddRow(SRDashboard.LicenseLicenseExpiryDateDesc, String.Format(SRDashboard.LicenseLicenseExpiryDate, ((DateTime)validLicense.ValidTo).ToShortDateString(), daysUntilExpiry), this._goLicenseManager, bar, expiringSoon);
                    }
                    if (validLicense.SupportExpiryDate != null)
                    {
                        // Support uses a 365-day scale. For example, 73 days left gives (292 ×
                        // 100) / 365 = 80, and the row warns once the count reaches the support
                        // threshold.
                        int daysUntilExpiry = (int)Math.Ceiling(((DateTime)validLicense.SupportExpiryDate - DateTime.Now).TotalDays);
                        bool expiringSoon = daysUntilExpiry <= Constants.SoonExpiringDaysSupport;
                        int bar = ((365 - daysUntilExpiry) * 100) / 365;
                        string supportLevel = validLicense.SupportLevel ?? "Support";
                        string label;
                        // A negative day count switches to the wording for a date in the past,
                        // which has no day count.
                        if (daysUntilExpiry < 0)
                        {
                            label = String.Format(SRDashboard.LicenseSupportExpiryDatePast, supportLevel, ((DateTime)validLicense.SupportExpiryDate).ToShortDateString());
                        }
                        else
                        {
                            label = String.Format(SRDashboard.LicenseSupportExpiryDateFuture, supportLevel, ((DateTime)validLicense.SupportExpiryDate).ToShortDateString(), daysUntilExpiry);
                        }
                        group.AddRow(SRDashboard.LicenseSupportExpiryDateDesc, label, this._goLicenseManager, bar, expiringSoon);
                    }
                    // Matches only when the nullable limit has a value. Free seats are the limit
                    // minus (UserCount − 1); for example, limit 10 and UserCount 8 give 3 free
                    // seats, a bar of (7 × 100) / 10 = 70, and no warning. The row warns at zero
                    // or fewer free seats.
                    if (validLicense.MaxNamedUsers is int maxNamedUsers)
                    {
                        int usage = maxNamedUsers - (info.UserCount - 1);
                        bool warning = usage <= 0;
                        int bar = ((maxNamedUsers - usage) * 100) / maxNamedUsers;
                        group.AddRow(SRDashboard.LicenseUsersDesc, String.Format(SRDashboard.LicenseUsersUnused, usage, maxNamedUsers), this._goLicenseManager, bar, warning);
                    }
                    else
                    {
                        // Without a named-user limit only the user count is shown, with no bar.
                        group.AddRow(SRDashboard.LicenseUsersDesc, String.Format(SRDashboard.LicenseUsersUsed, info.UserCount), this._goLicenseManager);
                    }
                }
                else
                {
                    // With no valid license a single row is shown with a full bar and the warning
                    // flag set.
                    group.AddRow(SRDashboard.LicenseInvalidOrExpiredDesc, SRDashboard.LicenseInvalidOrExpired, this._goLicenseManager, 100, true);
                }
            }

            #endregion

            this.dashboard.ResumeLayout();
        }

        /// <summary>
        /// Rebuilds the Home dashboard from data gathered on the worker thread: general info with
        /// update actions and a share control, the archive with disk usage, messages, the license
        /// note, links, and the advertisement banner when one is available.
        /// </summary>
        private void PopulateHomeDashboard(DashboardInfo info, string homeBasePath, long diskSizeMB)
        {
            this.pnlLoadingDashboard.Hide();
            this.dashboard.Reset();
            this.adBannerAdded = false; // dashboard is empty
            this.dashboard.SuspendLayout();

            this.PopulatePanelInfo(info.ArchiveTotalMessageCount);

            #region General

            DashboardGroup group = this.dashboard.AddGroup(SRDashboard.HomeGeneral);

            // Version strings with links

            List<DashboardTextRow.TextElement> appVersionElements = new List<DashboardTextRow.TextElement>();
            // Home shows the client's own version and build date, because the client is the
            // product here.
            appVersionElements.Add(new DashboardTextRow.TextElement(String.Format(SRDashboard.HomeGeneralVersion, MSEnv.AppVersion, MSEnv.AppBuildDate.ToShortDateString()), this._goAbout, false));
            List<DashboardTextRow.TextElement> updateMessageElements = new List<DashboardTextRow.TextElement>();
            List<DashboardTextRow.TextElement> updateActionElements = new List<DashboardTextRow.TextElement>();
            // When an update exists, the available version goes in its own row, and an Install
            // action runs the in-app updater. Otherwise a check-for-updates link, which uses the
            // same updater, follows the version.
            if (info.UpdateAvailable != YesNoContract.No)
            {
                updateMessageElements.Add(new DashboardTextRow.TextElement(String.Format(SRDashboard.HomeGeneralVersion, info.UpdateVersion, info.UpdateBuildDate.ToShortDateString()), null, false));
                updateActionElements.Add(new DashboardTextRow.TextElement(SRDashboard.GeneralUpdateAvailableInstall, this.HomeDashboardCheckForUpdatesClick, true));
                if (!String.IsNullOrEmpty(info.UpdateChangelogUrl))
                {
                    updateActionElements.Add(new DashboardTextRow.TextElement(SRDashboard.GeneralUpdateAvailableChangeLog, delegate { BrowserLauncher.OpenInWebBrowser(info.UpdateChangelogUrl, false); }, true));
                }
                if (!String.IsNullOrEmpty(info.UpdateNoticesUrl))
                {
                    updateActionElements.Add(new DashboardTextRow.TextElement(SRDashboard.GeneralUpdateAvailableUpdateNotices, delegate { BrowserLauncher.OpenInWebBrowser(info.UpdateNoticesUrl, false); }, true));
                }
            }
            else
            {
                appVersionElements.Add(new DashboardTextRow.TextElement(SRDashboard.GeneralVersionCheckForUpdates, this.HomeDashboardCheckForUpdatesClick, true));
            }
            group.AddControl(new DashboardTextRow(this.dashboard.Context, SRDashboard.ServerServiceVersionDesc, this._goAbout, appVersionElements));
            if (updateMessageElements.Count > 0)
            {
                group.AddControl(new DashboardTextRow(this.dashboard.Context, SRDashboard.GeneralUpdateAvailableDesc, null, updateMessageElements));
            }
            if (updateActionElements.Count > 0)
            {
                group.AddControl(new DashboardTextRow(this.dashboard.Context, "", null, updateActionElements));
            }

            group.AddControl(new DashboardShare(this.dashboard.Context, SRDashboard.HomeGeneralShare));

            #endregion

            #region Archive

            group = this.dashboard.AddGroup(SRDashboard.ArchiveDesc);
            // The MB figure comes from the worker's directory scan of the archive base path.
            group.AddRow(SRDashboard.ArchiveTotalSizeDesc, SRDashboard.ArchiveTotalSizeWithDiscUsage(info.ArchiveTotalMessageCount, diskSizeMB));
            group.AddRow(SRDashboard.HomeArchiveLocation, homeBasePath);
            // Uses the first reported drive whose letter prefixes the base path, compared
            // case-insensitively. It warns below 10% free, and the bar shows percent used. For
            // example, 40 GB free of 500 GB warns, because 40 < 50, and gives a bar of 100 − 8 =
            // 92.
            if (info.ServerInformationAvailable && info.ServerDrives != null)
            {
                foreach (ServerDrive drive in info.ServerDrives)
                {
                    if (homeBasePath.StartsWith(drive.DriveLetter, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bool warning = (drive.TotalFreeSpace < (drive.TotalSize / 10));
                        group.AddRow(
                            SRDashboard.HomeAvailableDiskSpace,
                            String.Format(SRDashboard.ServerDrive,
                                FileSizeFormatter.FormatSize(drive.TotalFreeSpace, 2),
                                FileSizeFormatter.FormatSize(drive.TotalSize, 2)),
                            null,
                            (int)(100 - (drive.TotalFreeSpace * 100 / drive.TotalSize)),
                            warning);
                        break;
                    }
                }
            }

            #endregion

            #region Messages

            this.InternalPopulateUserMessages(info.Messages);

            #endregion

            #region Home Additional Application Active Status

            // The license note has no icon, and its font is the label's current font with Bold
            // added.
            DashboardMessage licenseMessage = this.dashboard.AddGroup(SRDashboard.LicenseDesc).AddMessage((Image)null, SRDashboard.HomeGeneralLicense, this._goAbout);
            licenseMessage.TextLabel.Font = new Font(licenseMessage.TextLabel.Font, licenseMessage.TextLabel.Font.Style | FontStyle.Bold);

            #endregion

            #region Links

            DashboardGroup groupLinks = this.dashboard.AddGroup(SRDashboard.HomeLinks);
            // Each link row opens a home-page-go URL built from the given target with no context.
            // The calls below set the display order.
            Action<string, string> addLink = delegate (string target, string description)
            {
                groupLinks.AddMessage(
                    Icons.ArrowRight16,
                    description,
                    delegate
                    {
                        BrowserLauncher.OpenInWebBrowser(HomePageLinkBuilder.CreateHomePageGo(target, null).ToUrlString(), false);
                    });
            };
            addLink("home-help", StringResources.HomeLinkHomeHelp);
            addLink("home-website", StringResources.HomeLinkHomeWebsite);
            addLink("home-supportcommunity", StringResources.HomeLinkHomeSupportCommunity);
            addLink("home-facebook", StringResources.HomeLinkHomeFacebook);
            addLink("server-ad", StringResources.HomeLinkServerAd);

            #endregion

            #region Advertisement banner if we managed to load it

            if (!this.adBannerAdded) // the background thread may have been faster than us
            {
                // Both cached values come from an earlier download in this process, so a new
                // dashboard can show the banner without waiting.
                if (currentAdBanner != null && bannerImage != null) // create from cached values from a previous invocation
                {
                    this.adBannerAdded = true;
                    this.dashboard.AddGroup(SRDashboard.HomeOtherProducts).AddAdBannerRow(this.components, bannerImage, currentAdBanner.LinkDescription, currentAdBanner.LinkUrl);
                }
            }

            #endregion

            this.dashboard.ResumeLayout();

            // The download runs once per process. The thread copies the UI thread's culture and UI
            // culture, and any failure, such as an empty list or a bad image, is silently ignored
            // and not retried.
            if (!adBannerDefinitionFetched) // actually fetch the advertisement definitions
            {
                adBannerDefinitionFetched = true;
                (new Thread(delegate ()
                {
                    try
                    {
                        AdBanner[] allBannersInfo = UpdateChecker.DownloadHomeAdvertisements();

                        // Picks one banner uniformly at random from the downloaded definitions.
                        int bannerIdx = rnd.Next(0, allBannersInfo.Length);
                        currentAdBanner = allBannersInfo[bannerIdx];

                        Uri bannerImageUri;
                        // Only an absolute image URL is fetched. Otherwise no image is stored and
                        // no banner is added.
                        if (Uri.TryCreate(currentAdBanner.ImageUrl, UriKind.Absolute, out bannerImageUri))
                        {
                            using (WebClient wc = new WebClient())
                            {
                                MemoryStream bannerImageStream = new MemoryStream(wc.DownloadData(bannerImageUri));
                                // The static image is set before the UI callback runs, so later
                                // dashboards can use it even if this page is gone.
                                bannerImage = Image.FromStream(bannerImageStream);
                            }

                            // Run UI changes in UI thread
                            ThreadFactory.SynchronizeInvoke(this, delegate
                            {
                                // Skips disposed pages and dashboards that already have a banner
                                // from the cache path.
                                if (!IsDisposed && dashboard != null && adBannerAdded == false)
                                {
                                    adBannerAdded = true; // extra protection against doing it when there already was a quick response from the server before performing the dashboard item
                                    dashboard.SuspendLayout();
                                    this.dashboard.AddGroup(SRDashboard.HomeOtherProducts).AddAdBannerRow(this.components, bannerImage, currentAdBanner.LinkDescription, currentAdBanner.LinkUrl);
                                    dashboard.ResumeLayout();
                                }
                            });
                        }
                    }
                    catch
                    { 
                        // ignore
                    }
                }) { CurrentCulture = Thread.CurrentThread.CurrentCulture, CurrentUICulture = Thread.CurrentThread.CurrentUICulture }).Start();
            }
        }

        /// <summary>
        /// Fills the two header labels. A count of zero or more puts the archived count above the
        /// version; a negative count, such as the −1 from the user dashboard, shows only the
        /// version.
        /// </summary>
        private void PopulatePanelInfo(long messagesArchived)
        {
            // remove build number from application version (e.g. 1.2.3.4567 -> 1.2)
            var versionParts = MSEnv.AppVersion.Split('.');
            // Keeps at most the first two version parts. A version with a single part, such as
            // "7", stays as it is.
            var displayVersion = string.Join(".", versionParts.Take(2));
            if (messagesArchived >= 0)
            {
                // if messagesArchived has a valid value, then display it in lblBannerInfo0, and display the version in lblBannerInfo1
                this.lblBannerInfo0.Text = SRDashboard.BannerMessagesArchived(messagesArchived);
                this.lblBannerInfo1.Text = SRDashboard.BannerVersion(displayVersion);
            }
            else
            {
                // messagesArchived has a negative value (sign that it is not set or valid), so only display the version (user dashboard, works without admin rights)
                this.lblBannerInfo0.Text = SRDashboard.BannerVersion(displayVersion);
                this.lblBannerInfo1.Text = "";
            }

            // Refreshes the name display, which also restores label visibility according to edit
            // mode.
            this.UpdateUI();
        }

        /// <summary>
        /// The label shows the stored name. Without one, it shows a placeholder when the name may
        /// be set, or nothing otherwise. In edit mode both banner labels and the name label are
        /// hidden and the text box takes their place.
        /// </summary>
        private void UpdateUI()
        {
            this.lblUserName.Text = Personalization.GetName() ?? (Personalization.CanSetName() ? SRDashboard.BannerTypeNameHere : "");
            this.edtUserName.Text = Personalization.GetName() ?? "";
            this.lblBannerInfo1.Visible = !this._editUserName;
            this.lblBannerInfo0.Visible = !this._editUserName;
            this.lblUserName.Visible = !this._editUserName;
            this.edtUserName.Visible = this._editUserName;
        }

        /// <summary>
        /// Runs the Home updater. A true result restarts the host with the program's restart file
        /// and arguments; false does nothing more. ServerCancelledException is rethrown, and any
        /// other error is logged, after which the update-check page opens in the browser.
        /// </summary>
        private void HomeDashboardCheckForUpdatesClick(object sender, EventArgs e)
        {
            try
            {
                if (HomeAutoUpdate.Run(this))
                {
                    this.Host.Restart(Program.RestartFileName, Program.RestartArguments);
                    return;
                }
            }
            catch (ServerCancelledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Exception("Homepage.CheckForUpdates", ex);

                string url = HomePageLinkBuilder.CreateHomePageGo("updatecheck", MSEnv.AppVersion).ToUrlString();
                BrowserLauncher.OpenInWebBrowser(url, false);
            }
        }

        /// <summary>
        /// Adds one Messages group when there are messages and maps each message tag to a click
        /// target. Unknown tags, and handlers not created for this product type, leave the message
        /// without a target, but it is still shown.
        /// </summary>
        private void InternalPopulateUserMessages(IList<DashboardMessage2> messages)
        {
            if (messages.Count > 0)
            {
                DashboardGroup group = this.dashboard.AddGroup(SRDashboard.MessagesDesc);
                foreach (DashboardMessage2 message in messages)
                {
                    EventHandler invokeHandler = null;
                    switch (message.Tag)
                    {
                        case "DashboardArchivingProfileIssue":
                            invokeHandler = this._goArchive;
                            break;
                        case "DashboardExportProfileIssue":
                            invokeHandler = this._goExportBackup;
                            break;
                        case "DashboardComplianceIssue":
                            invokeHandler = this._goComplianceGeneral;
                            break;
                        case "DashboardFileGroupIssue":
                        case "DashboardMsgFileGroupOpenFailed":
                        case "DashboardMsgAutoCreateStoreSettingsInvalid":
                        case "DashboardMsgFileGroupUpgradeNeeded":
                        case "DashboardMsgAutoCreateStoreDeprecatedSettings":
                        case "DashboardMsgFileGroupExternalDeprecation":
                            invokeHandler = this._goStorageLocations;
                            break;
                        case "DashboardMsgSearchIndexRebuildNeeded":
                        case "IndexAttachmentFilterMissing":
                            // The same search-index tags open general settings in Home and
                            // full-text search settings in other editions.
                            if (ClientContext.Current.ProductType == ProductType.Home)
                            {
                                invokeHandler = this._goHomeGeneral;
                            }
                            else
                            {
                                invokeHandler = this._goFullTextSearch;
                            }
                            break;
                        case "SupportContractExpired":
                        case "SupportContractWillExpire":
                            invokeHandler = this._goLicenseManager;
                            break;
                        case "DashboardJobIssue":
                            invokeHandler = this._goJobs;
                            break;
                        case "SmtpSettingsIncomplete":
                            invokeHandler = this._goSmtpSettings;
                            break;
                        case "PageDirectoryServices":
                            invokeHandler = this._goDirectoryServices;
                            break;
                        case "OnlineHelpBackup":
                            invokeHandler = this._goOnlineHelpBackup;
                            break;
                        case "OnlineHelpSafeMode":
                            invokeHandler = this._goOnlineHelpSafeMode;
                            break;
                        case "OnlineHelpServerConfig":
                            invokeHandler = this._goOnlineHelpServerConfig;
                            break;
                        case "OnlineHelpArchiveInout":
                            invokeHandler = this._goOnlineHelpArchiveInout;
                            break;
                        case "EWSConversion":
                            invokeHandler = this._goEWSConversion;
                            // The message object's text is changed in place to add the click
                            // prompt.
                            message.Text = SRDashboard.DashboardClickMeMessageExtension(message.Text);
                            break;
                    }
                    group.AddMessage(message, invokeHandler);
                }
            }
        }

        /// <summary>
        /// Builds the dashboard for non-admin users from local data only: machine name, OS and
        /// bitness, client version and build date, and the connected server host.
        /// </summary>
        private void PopulateUserDashboard()
        {
            this.pnlLoadingDashboard.Hide();
            this.dashboard.Reset();
            this.dashboard.SuspendLayout();

            // −1 tells PopulatePanelInfo that no message count is available, so only the version
            // is shown.
            this.PopulatePanelInfo(-1);

            #region Local Machine

            DashboardGroup group = this.dashboard.AddGroup(SRDashboard.UserLocalMachineDesc);
            group.AddRow(SRDashboard.UserLocalMachineNameDesc, Dns.GetHostName());
            group.AddRow(SRDashboard.UserLocalMachineOperatingSystemDesc, MSEnv.OperatingSystemDisplayName);
            group.AddRow(SRDashboard.UserLocalMachineOperatingSystemBitnessDesc, (MSEnv.Is64BitOperatingSystem) ? "64-bit" : "32-bit");

            #endregion

            #region This Client

            group = this.dashboard.AddGroup(SRDashboard.UserClientDesc);
            group.AddRow(SRDashboard.UserClientVersionDesc, MSEnv.AppVersion);
            group.AddRow(SRDashboard.UserClientBuildDateDesc, MSEnv.AppBuildDate.ToShortDateString());

            #endregion

            #region Server

            group = this.dashboard.AddGroup(SRDashboard.UserServerDesc);
            group.AddRow(SRDashboard.UserServerConnectedToDesc, ClientContext.Current.Host);

            #endregion

            this.dashboard.ResumeLayout();
        }

        /// <summary>
        /// The page is captured in the closure, and Host is read when the handler is clicked rather
        /// than when it is created.
        /// </summary>
        private EventHandler CreateEventHandler(WellKnownPage page)
        {
            return delegate
            {
                this.Host.OpenPage(page);
            };
        }

        /// <summary>
        /// After the conversion dialog closes, the dashboard is reloaded so the message list
        /// reflects the new state.
        /// </summary>
        private EventHandler CreateEWSConversionEventHandler()
        {
            return delegate
            {
                ProfileConversion.ProfileConversionDialog.ShowToolDialog(this);
                this.RefreshDashboard();
            };
        }

        /// <summary>
        /// Builds a browser handler for a home-page-go target. The context is optional and is
        /// passed to the link builder as it is.
        /// </summary>
        private EventHandler CreateEventHandler(string target, string context = null)
        {
            return delegate
            {
                string url = HomePageLinkBuilder.CreateHomePageGo(target, context).ToUrlString();
                BrowserLauncher.OpenInWebBrowser(url, false);
            };
        }

        #region Notify

        /// <summary>
        /// Only WorkerCompleted triggers a dashboard reload; every other notification is ignored.
        /// </summary>
        public void Notify(PageNotificationType notificationType, object argument)
        {
            if (notificationType == PageNotificationType.WorkerCompleted)
            {
                this.RefreshDashboard();
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Default header painting. The image is loaded once into a static field. The whole header
        /// is filled with the image's upper-left pixel color, and the image is drawn right-aligned
        /// at header height, keeping its aspect ratio. For example, a 600×200 image in a 160-pixel
        /// header is drawn 480 pixels wide.
        /// </summary>
        private void headerBackground_Paint(object sender, PaintEventArgs e)
        {
            if (_ralvirioRightImage == null)
            {
                _ralvirioRightImage = new HeaderImage(Images.StartPageRight);
            }
            var graphics = e.Graphics;
            var clippingRect = headerBackground.ClientRectangle;
            using (var b = new SolidBrush(_ralvirioRightImage.UpperLeftPixelColor))
            {
                graphics.FillRectangle(b, clippingRect);
            }
            var targetHeight = clippingRect.Height;
            var targetWidth = (int)Math.Round((double)_ralvirioRightImage.Width / _ralvirioRightImage.Height * targetHeight);
            _ralvirioRightImage.Draw(graphics, new Rectangle(clippingRect.Right - targetWidth, clippingRect.Y, targetWidth, targetHeight), new Rectangle(0, 0, _ralvirioRightImage.Width, _ralvirioRightImage.Height));
        }

        /// <summary>
        /// Static image caches shared by every StartPage, each created on the first paint that
        /// needs it.
        /// </summary>
        private static HeaderImage _ralvirioRightImage;
        private static HeaderImage _brandedLeftImage;
        private static HeaderImage _brandedRightImage;

        /// <summary>
        /// Branded header painting. The background uses the branding color, or white if none is
        /// set. The optional left image is drawn at the left edge and the optional right image at
        /// the right edge, each scaled to header height with its aspect ratio kept.
        /// </summary>
        private void headerBackground_Paint_Branded(object sender, PaintEventArgs e)
        {
            if (ProductInfo.ClientBranding.HeaderLeftImage != null)
            {
                _brandedLeftImage = _brandedLeftImage ?? new HeaderImage(ProductInfo.ClientBranding.HeaderLeftImage);
            }

            if (ProductInfo.ClientBranding.HeaderRightImage != null)
            {
                _brandedRightImage = _brandedRightImage ?? new HeaderImage(ProductInfo.ClientBranding.HeaderRightImage);
            }

            var graphics = e.Graphics;
            var clippingRect = headerBackground.ClientRectangle;

            // The using declaration disposes the brush when the method returns.
            using var b = new SolidBrush(ProductInfo.ClientBranding.HeaderBackgroundColor ?? Color.White);
            graphics.FillRectangle(b, clippingRect);

            if (_brandedLeftImage != null)
            {
                var targetHeight = clippingRect.Height;
                var targetWidth = (int)Math.Round((double)_brandedLeftImage.Width / _brandedLeftImage.Height * targetHeight);
                _brandedLeftImage.Draw(graphics, new Rectangle(clippingRect.X, clippingRect.Y, targetWidth, targetHeight), new Rectangle(0, 0, _brandedLeftImage.Width, _brandedLeftImage.Height));
            }

            if (_brandedRightImage != null)
            {
                var targetHeight = clippingRect.Height;
                var targetWidth = (int)Math.Round((double)_brandedRightImage.Width / _brandedRightImage.Height * targetHeight);
                _brandedRightImage.Draw(graphics, new Rectangle(clippingRect.Right - targetWidth, clippingRect.Y, targetWidth, targetHeight), new Rectangle(0, 0, _brandedRightImage.Width, _brandedRightImage.Height));
            }
        }

        private void btnManagePasswords_Click(object sender, EventArgs e)
        {
            PasswordDialog.ChangeOwnPassword(this);
        }

        /// <summary>
        /// Enters edit mode only when the name may be set and no edit is in progress, then focuses
        /// the text box and selects its text so typing replaces it.
        /// </summary>
        private void lblUserName_Click(object sender, EventArgs e)
        {
            if (Personalization.CanSetName())
            {
                if (!this._editUserName)
                {
                    if (Personalization.CanSetName())
                    {
                        this._editUserName = true;
                        this.UpdateUI();
                        this.edtUserName.Focus();
                        this.edtUserName.SelectAll();
                    }
                }
            }
        }

        /// <summary>
        /// Wired to the text box's Leave event and to clicks on the version panel; either one
        /// commits the edit.
        /// </summary>
        private void edtUserName_LostFocus(object sender, EventArgs e)
        {
            FinishEdtUserName(false);
        }

        /// <summary>
        /// Clicks on the header and on the logo also commit a pending name edit.
        /// </summary>
        private void headerBackground_Click(object sender, EventArgs e)
        {
            FinishEdtUserName(false);
        }

        /// <summary>
        /// Does nothing unless an edit is in progress. When not aborted, the normalized text is
        /// saved before edit mode ends, and UpdateUI then shows the saved name.
        /// </summary>
        private void FinishEdtUserName(bool abort)
        {
            if (_editUserName)
            {
                if (!abort)
                {
                    Personalization.SetName(TextNormalizer.Normalize(edtUserName.Text));
                }
                _editUserName = false;
                UpdateUI();
            }
        }

        /// <summary>
        /// Enter commits the name and Escape (character 27) discards it. Other keys type normally.
        /// </summary>
        private void edtUserName_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                FinishEdtUserName(false);
            }
            else if (e.KeyChar == 27)
            {
                FinishEdtUserName(true);
            }
        }

        /// <summary>
        /// Protection state is read before the backup runs. The host restarts only when the key was
        /// password-protected and the backup succeeded.
        /// </summary>
        private void btnCreateBackup_Click(object sender, EventArgs e)
        {
            bool masterKeyPasswordProtected = ClientContext.Current.Intf.StoreMasterKeyIsPasswordProtected();
            bool backupSucceeded = CreateBackupTool.Execute(this);
            if (masterKeyPasswordProtected && backupSucceeded)
            {
                MessageDisplay.Information(this, StringResources.RestartAfterBackup);
                Host.Restart(null, null);
            }
        }

        /// <summary>
        /// Opens the change or set dialog according to the current protection state, and updates
        /// the button label only after the dialog reports success.
        /// </summary>
        private void btnHomeKeyProtection_Click(object sender, EventArgs e)
        {
            if(ClientContext.Current.Intf.StoreMasterKeyIsPasswordProtected())
            {
                if (ArchiveProtectionDialog.ChangePassword(this))
                {
                    btnHomeKeyProtection.Text = StringResources.HomeButtonActivatePassword;
                }
            }
            else
            {
                if (ArchiveProtectionDialog.SetPassword(this))
                {
                    btnHomeKeyProtection.Text = StringResources.HomeButtonChangePassword;
                }
            }
        }

        /// <summary>
        /// The warning wording changes when a password or trusted-device token is stored. On Yes,
        /// both are cleared and the whole application exits.
        /// </summary>
        private void btnLogout_Click(object sender, EventArgs e)
        {
            string questionText = ClientLoginInfo.PasswordOrTrustedDeviceTokenStored ? StringResources.LogoutHintWithRemoveWarning : StringResources.LogoutHint;
            if (MessageDisplay.ConfirmYesNo(this, questionText))
            {
                ClientLoginInfo.ClearPasswordAndTrustedDeviceToken();
                Application.Exit();
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Owns the localizer and is also passed to AddAdBannerRow. It is disposed together with
        /// the page.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ResourceLocalizer localizer;
        private RalviRio.Controls.MSLabel lblAssemblyDescription;
        private RalviRio.Controls.Line line2;
        private RalviRio.Controls.MSLabel lblQuickAccess;
        private RalviRio.Controls.MSLabel lblDashboard;
        private RalviRio.Controls.Dashboard.DashboardControl dashboard;
        private System.Windows.Forms.Panel pnlLoadingDashboard;
        private System.Windows.Forms.PictureBox picLoadingDashboard;
        private RalviRio.Controls.MSLabel lblLoadingDashboard;
        private RalviRio.Controls.LargeOptionButton btnGoExport;
        private RalviRio.Controls.MSCanvas headerBackground;
        private System.Windows.Forms.Panel pnlBody;
        private RalviRio.Controls.LargeOptionButton btnManagePasswords;
        private RalviRio.Controls.LargeOptionButton btnGoAdminTools;
        private RalviRio.Controls.LargeOptionButton btnGoImport;
        private RalviRio.Controls.LargeOptionButton btnGoExtendedSearch;
        private RalviRio.Controls.TransparentPanel pnlVersion;
        private RalviRio.Controls.MSLabel lblBannerInfo1;
        private RalviRio.Controls.MSLabel lblBannerInfo0;
        private RalviRio.Controls.MSLabel lblUserName;
        private System.Windows.Forms.PictureBox imgProductLogo;
        private RalviRio.Controls.MSTextBox edtUserName;
        private RalviRio.Controls.LargeOptionButton btnCreateBackup;
        private RalviRio.Controls.LargeOptionButton btnHomeKeyProtection;
        private RalviRio.Controls.LargeOptionButton btnLogout;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out all controls at 96 DPI, with DPI auto-scaling. Every quick-access
        /// button starts hidden, and Initialize later shows and repositions the chosen ones. The
        /// loading panel sits inside the dashboard control.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.localizer = new ResourceLocalizer(this.components);
            this.lblAssemblyDescription = new RalviRio.Controls.MSLabel();
            this.headerBackground = new RalviRio.Controls.MSCanvas();
            this.pnlVersion = new RalviRio.Controls.TransparentPanel();
            this.lblBannerInfo1 = new RalviRio.Controls.MSLabel();
            this.lblBannerInfo0 = new RalviRio.Controls.MSLabel();
            this.imgProductLogo = new System.Windows.Forms.PictureBox();
            this.edtUserName = new RalviRio.Controls.MSTextBox();
            this.lblUserName = new RalviRio.Controls.MSLabel();
            this.pnlBody = new System.Windows.Forms.Panel();
            this.btnLogout = new RalviRio.Controls.LargeOptionButton();
            this.btnHomeKeyProtection = new RalviRio.Controls.LargeOptionButton();
            this.btnCreateBackup = new RalviRio.Controls.LargeOptionButton();
            this.btnManagePasswords = new RalviRio.Controls.LargeOptionButton();
            this.btnGoExport = new RalviRio.Controls.LargeOptionButton();
            this.lblDashboard = new RalviRio.Controls.MSLabel();
            this.dashboard = new RalviRio.Controls.Dashboard.DashboardControl();
            this.pnlLoadingDashboard = new System.Windows.Forms.Panel();
            this.picLoadingDashboard = new System.Windows.Forms.PictureBox();
            this.lblLoadingDashboard = new RalviRio.Controls.MSLabel();
            this.lblQuickAccess = new RalviRio.Controls.MSLabel();
            this.line2 = new RalviRio.Controls.Line();
            this.btnGoAdminTools = new RalviRio.Controls.LargeOptionButton();
            this.btnGoImport = new RalviRio.Controls.LargeOptionButton();
            this.btnGoExtendedSearch = new RalviRio.Controls.LargeOptionButton();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.headerBackground.SuspendLayout();
            this.pnlVersion.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgProductLogo)).BeginInit();
            this.pnlBody.SuspendLayout();
            this.dashboard.SuspendLayout();
            this.pnlLoadingDashboard.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLoadingDashboard)).BeginInit();
            this.SuspendLayout();
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "StartPage_";
            this.localizer.ResourceSource = "RalviRio.Client.UI";
            // 
            // lblAssemblyDescription
            // 
            this.lblAssemblyDescription.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lblAssemblyDescription.AutoSize = true;
            this.lblAssemblyDescription.Font = new System.Drawing.Font("Arial", 20F, System.Drawing.FontStyle.Bold);
            this.lblAssemblyDescription.ForeColor = System.Drawing.Color.Silver;
            this.lblAssemblyDescription.Location = new System.Drawing.Point(14, 623);
            this.lblAssemblyDescription.Name = "lblAssemblyDescription";
            this.localizer.SetPropertyName(this.lblAssemblyDescription, "");
            this.localizer.SetResourceName(this.lblAssemblyDescription, "");
            this.lblAssemblyDescription.Size = new System.Drawing.Size(228, 32);
            this.lblAssemblyDescription.TabIndex = 47;
            this.lblAssemblyDescription.Text = "[AssemblyDesc]";
            this.lblAssemblyDescription.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            this.lblAssemblyDescription.UseMnemonic = false;
            // 
            // headerBackground
            // 
            this.headerBackground.Controls.Add(this.pnlVersion);
            this.headerBackground.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerBackground.Location = new System.Drawing.Point(0, 0);
            this.headerBackground.Name = "headerBackground";
            this.localizer.SetPropertyName(this.headerBackground, "");
            this.localizer.SetResourceName(this.headerBackground, "");
            this.headerBackground.Size = new System.Drawing.Size(1082, 160);
            this.headerBackground.TabIndex = 52;
            this.headerBackground.TabStop = false;
            this.headerBackground.Click += new System.EventHandler(this.headerBackground_Click);
            // 
            // pnlVersion
            // 
            this.pnlVersion.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnlVersion.AutoSize = true;
            this.pnlVersion.BackColor = System.Drawing.Color.Transparent;
            this.pnlVersion.Controls.Add(this.lblBannerInfo1);
            this.pnlVersion.Controls.Add(this.lblBannerInfo0);
            this.pnlVersion.Controls.Add(this.imgProductLogo);
            this.pnlVersion.Controls.Add(this.edtUserName);
            this.pnlVersion.Controls.Add(this.lblUserName);
            this.pnlVersion.ForeColor = System.Drawing.SystemColors.ControlText;
            this.pnlVersion.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pnlVersion.Location = new System.Drawing.Point(28, 32);
            this.pnlVersion.Name = "pnlVersion";
            this.localizer.SetPropertyName(this.pnlVersion, "");
            this.localizer.SetResourceName(this.pnlVersion, "");
            this.pnlVersion.Size = new System.Drawing.Size(322, 100);
            this.pnlVersion.TabIndex = 56;
            this.pnlVersion.Click += new System.EventHandler(this.edtUserName_LostFocus);
            // 
            // lblBannerInfo1
            // 
            this.lblBannerInfo1.AutoSize = true;
            this.lblBannerInfo1.ForeColor = System.Drawing.Color.White;
            this.lblBannerInfo1.Location = new System.Drawing.Point(0, 71);
            this.lblBannerInfo1.Name = "lblBannerInfo1";
            this.localizer.SetPropertyName(this.lblBannerInfo1, "");
            this.localizer.SetResourceName(this.lblBannerInfo1, "");
            this.lblBannerInfo1.Size = new System.Drawing.Size(13, 13);
            this.lblBannerInfo1.TabIndex = 4;
            this.lblBannerInfo1.Text = "V";
            // 
            // lblBannerInfo0
            // 
            this.lblBannerInfo0.AutoSize = true;
            this.lblBannerInfo0.ForeColor = System.Drawing.Color.White;
            this.lblBannerInfo0.Location = new System.Drawing.Point(0, 55);
            this.lblBannerInfo0.Name = "lblBannerInfo0";
            this.localizer.SetPropertyName(this.lblBannerInfo0, "");
            this.localizer.SetResourceName(this.lblBannerInfo0, "");
            this.lblBannerInfo0.Size = new System.Drawing.Size(51, 13);
            this.lblBannerInfo0.TabIndex = 3;
            this.lblBannerInfo0.Text = "msLabel3";
            // 
            // imgProductLogo
            // 
            this.imgProductLogo.Location = new System.Drawing.Point(0, 0);
            this.imgProductLogo.Name = "imgProductLogo";
            this.localizer.SetPropertyName(this.imgProductLogo, "");
            this.localizer.SetResourceName(this.imgProductLogo, "");
            this.imgProductLogo.Size = new System.Drawing.Size(319, 36);
            this.imgProductLogo.TabIndex = 0;
            this.imgProductLogo.TabStop = false;
            this.imgProductLogo.Click += new System.EventHandler(this.headerBackground_Click);
            // 
            // edtUserName
            // 
            this.edtUserName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.edtUserName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.edtUserName.CueBanner = null;
            this.edtUserName.ForeColor = System.Drawing.Color.Black;
            this.edtUserName.Location = new System.Drawing.Point(0, 39);
            this.edtUserName.MaxLength = 100;
            this.edtUserName.Name = "edtUserName";
            this.localizer.SetPropertyName(this.edtUserName, "");
            this.localizer.SetResourceName(this.edtUserName, "");
            this.edtUserName.Size = new System.Drawing.Size(274, 14);
            this.edtUserName.TabIndex = 5;
            this.edtUserName.TabStop = false;
            this.edtUserName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtUserName_KeyPress);
            this.edtUserName.Leave += new System.EventHandler(this.edtUserName_LostFocus);
            // 
            // lblUserName
            // 
            this.lblUserName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblUserName.BackColor = System.Drawing.Color.Transparent;
            this.lblUserName.ForeColor = System.Drawing.Color.White;
            this.lblUserName.Location = new System.Drawing.Point(0, 39);
            this.lblUserName.Name = "lblUserName";
            this.localizer.SetPropertyName(this.lblUserName, "");
            this.localizer.SetResourceName(this.lblUserName, "");
            this.lblUserName.Size = new System.Drawing.Size(316, 21);
            this.lblUserName.TabIndex = 2;
            this.lblUserName.Text = "msLabel2";
            this.lblUserName.Click += new System.EventHandler(this.lblUserName_Click);
            // 
            // pnlBody
            // 
            this.pnlBody.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnlBody.Controls.Add(this.btnLogout);
            this.pnlBody.Controls.Add(this.btnHomeKeyProtection);
            this.pnlBody.Controls.Add(this.btnCreateBackup);
            this.pnlBody.Controls.Add(this.btnManagePasswords);
            this.pnlBody.Controls.Add(this.btnGoExport);
            this.pnlBody.Controls.Add(this.lblDashboard);
            this.pnlBody.Controls.Add(this.dashboard);
            this.pnlBody.Controls.Add(this.lblQuickAccess);
            this.pnlBody.Controls.Add(this.line2);
            this.pnlBody.Controls.Add(this.btnGoAdminTools);
            this.pnlBody.Controls.Add(this.btnGoImport);
            this.pnlBody.Controls.Add(this.btnGoExtendedSearch);
            this.pnlBody.Location = new System.Drawing.Point(0, 157);
            this.pnlBody.Name = "pnlBody";
            this.localizer.SetPropertyName(this.pnlBody, "");
            this.localizer.SetResourceName(this.pnlBody, "");
            this.pnlBody.Size = new System.Drawing.Size(1082, 615);
            this.pnlBody.TabIndex = 53;
            // 
            // btnLogout
            // 
            this.btnLogout.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnLogout.ForeColor = System.Drawing.Color.FromArgb(43, 43, 43);
            this.btnLogout.Image = RalviRio.Resources.Icons.Exit32;
            this.btnLogout.Location = new System.Drawing.Point(20, 428);
            this.btnLogout.Name = "btnLogout";
            this.localizer.SetPropertyName(this.btnLogout, "");
            this.localizer.SetResourceName(this.btnLogout, "Logout");
            this.btnLogout.Size = new System.Drawing.Size(256, 48);
            this.btnLogout.TabIndex = 7;
            this.btnLogout.UseVisualStyleBackColor = true;
            this.btnLogout.Visible = false;
            this.btnLogout.Click += new System.EventHandler(this.btnLogout_Click);
            // 
            // btnHomeKeyProtection
            // 
            this.btnHomeKeyProtection.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnHomeKeyProtection.ForeColor = System.Drawing.Color.FromArgb(43, 43, 43);
            this.btnHomeKeyProtection.Image = RalviRio.Resources.Icons.Lock32;
            this.btnHomeKeyProtection.Location = new System.Drawing.Point(20, 320);
            this.btnHomeKeyProtection.Name = "btnHomeKeyProtection";
            this.localizer.SetPropertyName(this.btnHomeKeyProtection, "");
            this.localizer.SetResourceName(this.btnHomeKeyProtection, "");
            this.btnHomeKeyProtection.Size = new System.Drawing.Size(256, 48);
            this.btnHomeKeyProtection.TabIndex = 5;
            this.btnHomeKeyProtection.Text = "[HomeKeyProtection]";
            this.btnHomeKeyProtection.UseVisualStyleBackColor = true;
            this.btnHomeKeyProtection.Visible = false;
            this.btnHomeKeyProtection.Click += new System.EventHandler(this.btnHomeKeyProtection_Click);
            // 
            // btnCreateBackup
            // 
            this.btnCreateBackup.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnCreateBackup.ForeColor = System.Drawing.Color.FromArgb(43, 43, 43);
            this.btnCreateBackup.Image = RalviRio.Resources.Icons.PlugUSB32;
            this.btnCreateBackup.Location = new System.Drawing.Point(20, 266);
            this.btnCreateBackup.Name = "btnCreateBackup";
            this.localizer.SetPropertyName(this.btnCreateBackup, "");
            this.localizer.SetResourceName(this.btnCreateBackup, "CreateBackup");
            this.btnCreateBackup.Size = new System.Drawing.Size(256, 48);
            this.btnCreateBackup.TabIndex = 4;
            this.btnCreateBackup.UseVisualStyleBackColor = true;
            this.btnCreateBackup.Visible = false;
            this.btnCreateBackup.Click += new System.EventHandler(this.btnCreateBackup_Click);
            // 
            // btnManagePasswords
            // 
            this.btnManagePasswords.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnManagePasswords.ForeColor = System.Drawing.Color.FromArgb(43, 43, 43);
            this.btnManagePasswords.Image = RalviRio.Resources.Icons.Key32;
            this.btnManagePasswords.Location = new System.Drawing.Point(20, 212);
            this.btnManagePasswords.Name = "btnManagePasswords";
            this.localizer.SetPropertyName(this.btnManagePasswords, "");
            this.localizer.SetResourceName(this.btnManagePasswords, "ManagePasswords");
            this.btnManagePasswords.Size = new System.Drawing.Size(256, 48);
            this.btnManagePasswords.TabIndex = 3;
            this.btnManagePasswords.UseVisualStyleBackColor = true;
            this.btnManagePasswords.Visible = false;
            this.btnManagePasswords.Click += new System.EventHandler(this.btnManagePasswords_Click);
            // 
            // btnGoExport
            // 
            this.btnGoExport.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnGoExport.ForeColor = System.Drawing.Color.FromArgb(43, 43, 43);
            this.btnGoExport.Image = RalviRio.Resources.Icons.Export32;
            this.btnGoExport.Location = new System.Drawing.Point(20, 158);
            this.btnGoExport.Name = "btnGoExport";
            this.localizer.SetPropertyName(this.btnGoExport, "");
            this.localizer.SetResourceName(this.btnGoExport, "GoExport");
            this.btnGoExport.Size = new System.Drawing.Size(256, 48);
            this.btnGoExport.TabIndex = 2;
            this.btnGoExport.UseVisualStyleBackColor = true;
            this.btnGoExport.Visible = false;
            this.btnGoExport.Click += new System.EventHandler(this.btnGoExport_Click);
            // 
            // lblDashboard
            // 
            this.lblDashboard.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblDashboard.BackColor = System.Drawing.SystemColors.Control;
            this.lblDashboard.Location = new System.Drawing.Point(313, 22);
            this.lblDashboard.Name = "lblDashboard";
            this.localizer.SetPropertyName(this.lblDashboard, "");
            this.localizer.SetResourceName(this.lblDashboard, "Dashboard");
            this.lblDashboard.Size = new System.Drawing.Size(750, 22);
            this.lblDashboard.TabIndex = 8;
            this.lblDashboard.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dashboard
            // 
            this.dashboard.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dashboard.AutoScroll = true;
            this.dashboard.Controls.Add(this.pnlLoadingDashboard);
            this.dashboard.Location = new System.Drawing.Point(316, 50);
            this.dashboard.Name = "dashboard";
            this.localizer.SetPropertyName(this.dashboard, "");
            this.localizer.SetResourceName(this.dashboard, "");
            this.dashboard.Size = new System.Drawing.Size(747, 543);
            this.dashboard.TabIndex = 8;
            // 
            // pnlLoadingDashboard
            // 
            this.pnlLoadingDashboard.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.pnlLoadingDashboard.Controls.Add(this.picLoadingDashboard);
            this.pnlLoadingDashboard.Controls.Add(this.lblLoadingDashboard);
            this.pnlLoadingDashboard.Location = new System.Drawing.Point(295, 50);
            this.pnlLoadingDashboard.Name = "pnlLoadingDashboard";
            this.localizer.SetPropertyName(this.pnlLoadingDashboard, "");
            this.localizer.SetResourceName(this.pnlLoadingDashboard, "");
            this.pnlLoadingDashboard.Size = new System.Drawing.Size(160, 16);
            this.pnlLoadingDashboard.TabIndex = 51;
            // 
            // picLoadingDashboard
            // 
            this.picLoadingDashboard.Image = RalviRio.Resources.Images.ProgressIndicator;
            this.picLoadingDashboard.Location = new System.Drawing.Point(0, 0);
            this.picLoadingDashboard.Name = "picLoadingDashboard";
            this.localizer.SetPropertyName(this.picLoadingDashboard, "");
            this.localizer.SetResourceName(this.picLoadingDashboard, "");
            this.picLoadingDashboard.Size = new System.Drawing.Size(16, 16);
            this.picLoadingDashboard.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picLoadingDashboard.TabIndex = 16;
            this.picLoadingDashboard.TabStop = false;
            // 
            // lblLoadingDashboard
            // 
            this.lblLoadingDashboard.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblLoadingDashboard.AutoSize = true;
            this.lblLoadingDashboard.Location = new System.Drawing.Point(22, 1);
            this.lblLoadingDashboard.Name = "lblLoadingDashboard";
            this.localizer.SetPropertyName(this.lblLoadingDashboard, "");
            this.localizer.SetResourceName(this.lblLoadingDashboard, "LoadingDashboard");
            this.lblLoadingDashboard.Size = new System.Drawing.Size(112, 13);
            this.lblLoadingDashboard.TabIndex = 15;
            this.lblLoadingDashboard.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblQuickAccess
            // 
            this.lblQuickAccess.BackColor = System.Drawing.SystemColors.Control;
            this.lblQuickAccess.Location = new System.Drawing.Point(21, 22);
            this.lblQuickAccess.Name = "lblQuickAccess";
            this.localizer.SetPropertyName(this.lblQuickAccess, "");
            this.localizer.SetResourceName(this.lblQuickAccess, "QuickAccess");
            this.lblQuickAccess.Size = new System.Drawing.Size(255, 22);
            this.lblQuickAccess.TabIndex = 58;
            this.lblQuickAccess.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // line2
            // 
            this.line2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.line2.Location = new System.Drawing.Point(293, 22);
            this.line2.Name = "line2";
            this.line2.PenColor = System.Drawing.Color.DarkGray;
            this.line2.PenTexture = null;
            this.localizer.SetPropertyName(this.line2, "");
            this.localizer.SetResourceName(this.line2, "");
            this.line2.Size = new System.Drawing.Size(8, 571);
            this.line2.TabIndex = 57;
            this.line2.TabStop = false;
            this.line2.Text = "line2";
            // 
            // btnGoAdminTools
            // 
            this.btnGoAdminTools.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnGoAdminTools.ForeColor = System.Drawing.Color.FromArgb(43, 43, 43);
            this.btnGoAdminTools.Image = RalviRio.Resources.Icons.PreferencesEdit32;
            this.btnGoAdminTools.Location = new System.Drawing.Point(20, 374);
            this.btnGoAdminTools.Name = "btnGoAdminTools";
            this.localizer.SetPropertyName(this.btnGoAdminTools, "");
            this.localizer.SetResourceName(this.btnGoAdminTools, "GoAdminTools");
            this.btnGoAdminTools.Size = new System.Drawing.Size(256, 48);
            this.btnGoAdminTools.TabIndex = 6;
            this.btnGoAdminTools.UseVisualStyleBackColor = true;
            this.btnGoAdminTools.Visible = false;
            this.btnGoAdminTools.Click += new System.EventHandler(this.btnGoAdminTools_Click);
            // 
            // btnGoImport
            // 
            this.btnGoImport.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnGoImport.ForeColor = System.Drawing.Color.FromArgb(43, 43, 43);
            this.btnGoImport.Image = RalviRio.Resources.Icons.Import32;
            this.btnGoImport.Location = new System.Drawing.Point(20, 50);
            this.btnGoImport.Name = "btnGoImport";
            this.localizer.SetPropertyName(this.btnGoImport, "");
            this.localizer.SetResourceName(this.btnGoImport, "GoImport");
            this.btnGoImport.Size = new System.Drawing.Size(256, 48);
            this.btnGoImport.TabIndex = 0;
            this.btnGoImport.UseVisualStyleBackColor = true;
            this.btnGoImport.Visible = false;
            this.btnGoImport.Click += new System.EventHandler(this.btnGoImport_Click);
            // 
            // btnGoExtendedSearch
            // 
            this.btnGoExtendedSearch.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnGoExtendedSearch.ForeColor = System.Drawing.Color.FromArgb(43, 43, 43);
            this.btnGoExtendedSearch.Image = RalviRio.Resources.Icons.Search32;
            this.btnGoExtendedSearch.Location = new System.Drawing.Point(20, 104);
            this.btnGoExtendedSearch.Name = "btnGoExtendedSearch";
            this.localizer.SetPropertyName(this.btnGoExtendedSearch, "");
            this.localizer.SetResourceName(this.btnGoExtendedSearch, "GoExtendedSearch");
            this.btnGoExtendedSearch.Size = new System.Drawing.Size(256, 48);
            this.btnGoExtendedSearch.TabIndex = 1;
            this.btnGoExtendedSearch.UseVisualStyleBackColor = true;
            this.btnGoExtendedSearch.Visible = false;
            this.btnGoExtendedSearch.Click += new System.EventHandler(this.btnGoExtendedSearch_Click);
            // 
            // StartPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblAssemblyDescription);
            this.Controls.Add(this.headerBackground);
            this.Controls.Add(this.pnlBody);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "StartPage";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(1082, 704);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.headerBackground.ResumeLayout(false);
            this.headerBackground.PerformLayout();
            this.pnlVersion.ResumeLayout(false);
            this.pnlVersion.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgProductLogo)).EndInit();
            this.pnlBody.ResumeLayout(false);
            this.dashboard.ResumeLayout(false);
            this.pnlLoadingDashboard.ResumeLayout(false);
            this.pnlLoadingDashboard.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLoadingDashboard)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
