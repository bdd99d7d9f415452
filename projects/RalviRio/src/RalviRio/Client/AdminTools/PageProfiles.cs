/*
 * Runs the profile manager page. A grid lists archive or export profiles fetched through
 * ClientContext.Current.Intf, a right-hand pane describes the selected profile, and a row of
 * wizard controls creates new profiles. IPage2.Initialize picks the page type from its arguments
 * and calls Initialize, which builds the wizard controls and image lists and calls DoRefresh. The
 * host later calls InitializedAndShown, which adds any profile handed in. DoRefresh reloads
 * _profileList and _profileStatusList and repopulates the grid. Grid selection drives UpdateUI,
 * which sets command availability and rebuilds the pane only when the selected ID or version
 * changes. Two timers animate running rows and poll status in the background.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Linq;

using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using RalviRio.Common;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Core;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;
using System.Media;
using RalviRio.Resources;
using RalviRio.Common.WorkerFramework;
using RalviRio.Common.Progress;
using RalviRio.Client.ProfileWizards;
using RalviRio.Client.Profiles;
using RalviRio.Client.Home;
using RalviRio.Client.ProfileConversion;

#pragma warning disable CS0169 // field not used
#pragma warning disable CS0414 // field assigned but never used

namespace RalviRio.Client.AdminTools
{
    /// <summary>
    /// Every profile command sends its change to the server through ClientContext.Current.Intf
    /// and then reloads the whole grid with DoRefresh, so the grid never holds edits of its own.
    /// </summary>
    public partial class PageProfiles : MSUserControl, IPage, IPage2, IPageNotify, IHelpTopicProvider
    {
        private IPageHost _host;
        private bool _initializing;
        /// <summary>
        /// Frame index into grid.StateImageList. progressIndicatorTimer_Tick advances it, and
        /// UpdateListViewItemsCallback assigns it to every running row, so all running rows show
        /// the same frame.
        /// </summary>
        private int _currentProgressIndicatorImageIndex;

        /// <summary>
        /// Set once in IPage2.Initialize and read everywhere else: it decides which profile types
        /// are listed and polled, which rights are checked, the clipboard format, the help topic
        /// and whether drag and drop is accepted.
        /// </summary>
        private ProfileManagerType type;
        /// <summary>
        /// Both lists start empty rather than null, so Array.Find in the callbacks and
        /// GetSelectedProfiles returns null instead of throwing before the first refresh.
        /// </summary>
        private Profile2[] _profileList = new Profile2[0];
        /// <summary>
        /// Replaced as a whole by DoRefresh and by the background poll, never edited in place;
        /// readers look profiles up by ProfileID.
        /// </summary>
        private ProfileStatus[] _profileStatusList = new ProfileStatus[0];
        /// <summary>
        /// Holds a profile passed to IPage2.Initialize until InitializedAndShown adds it; it is
        /// cleared there whether or not adding succeeds.
        /// </summary>
        private Profile2 initialProfile = null;

        /// <summary>
        /// The three sentinels are negative, so a test of _rightPaneProfileID &gt;= 0 means exactly
        /// one real profile is shown in the right pane.
        /// </summary>
        private const long RightPaneProfileID_None = -1;
        private const long RightPaneProfileID_Multiple = -2;
        private const long RightPaneProfileID_Uninitialized = -3;
        /// <summary>
        /// Starts as Uninitialized rather than None, so the first UpdateUI always sees a change and
        /// builds the pane even when nothing is selected.
        /// </summary>
        private long _rightPaneProfileID = RightPaneProfileID_Uninitialized;
        /// <summary>
        /// Compared together with the ID, so a refreshed profile whose Version differs rebuilds the
        /// pane even though the same row stays selected.
        /// </summary>
        private long _rightPaneProfileVersion = -1;
        /// <summary>
        /// Non-null only while _rightPaneProfileID &gt;= 0; btnProfileLastResultDetails_Click
        /// relies on this.
        /// </summary>
        private Profile2 _rightPaneProfile = null;

        public PageProfiles()
        {
            InitializeComponent();
            // Applies the localized texts from this assembly to the designer controls before any
            // code below changes their text.
            localizer.Execute(GetType().Assembly);
            // In the UI self-test context the constructor stops here, and the schedule menu item
            // keeps its designer placeholder text.
            if (UiSelfTest.__UISelfTestContext)
                return;
            this.miProfileSchedule.Text = StringResources.ProfMgrCreateScheduledTask(System.Environment.MachineName.ToUpperInvariant());
        }

        public IPageHost Host
        {
            get { return _host; }
            set { _host = value; }
        }
        void IPage.Initialize()
        {                        
            // This page cannot start without arguments; the host must use IPage2.Initialize, which
            // sets the page type first.
            throw new InvalidOperationException();
        }

        void IPage2.Initialize(object[] args)
        {
                        
            // A first argument equal to the char 'E' selects Export. Any other value, or an empty
            // array, selects Archive. The type must be set before Initialize, because Initialize
            // reads it.
            if (args.Length >= 1 && args[0] is char && ((char)args[0]) == 'E')
                this.type = ProfileManagerType.Export;
            else
                this.type = ProfileManagerType.Archive;
            
            Initialize();
            // Only a two-element array carries a start profile, and a second argument that is not
            // a Profile2 is ignored. The profile is only stored here; InitializedAndShown adds it.
            if (args.Length == 2)
            {
                Profile2 p = args[1] as Profile2;
                if (p != null)
                    this.initialProfile = p;
            }
        }

        public void InitializedAndShown()
        {
            if (this.initialProfile != null)
            {
                // The finally block clears initialProfile even when AddProfile throws (for example
                // for missing rights), so a later call does not try to add the same profile again.
                try
                {
                    // true opens the profile editor before the profile is saved, and cancelling
                    // the editor adds nothing.
                    AddProfile(this.initialProfile, true);
                }
                finally
                {
                    this.initialProfile = null;
                }
            }
        }

        /// <summary>
        /// Nothing on this page holds unsaved state, so closing is never refused.
        /// </summary>
        public bool CloseQuery()
        {
            return true;
        }

        public PageOptions Options
        {
            get { return PageOptions.None; }
        }

        public void Initialize()
        {
            // While _initializing is true, chkAllUsers_CheckedChanged does not refresh; the
            // finally block resets it even if building the controls throws.
            _initializing = true;
            try
            {

                bool isAdmin = ClientContext.Current.UserInfo.IsAdmin;

                // Export pages swap in the export icon and copy their help text from the hidden
                // lblHelpTextExportBackup label.
                pictureBox.Image = type == ProfileManagerType.Archive ? Icons.Import48 : Icons.Export48;
                if (type == ProfileManagerType.Export)
                    lblHelpText.Text = lblHelpTextExportBackup.Text;
                                
                // The wizard manager must be initialized before its wizard groups are read by the
                // Create* methods below.
                ProfileWizardManager.Initialize();

                Control profileWizardContainer;
                if(ProductInfo.ProductType == ProductType.Home )
                    profileWizardContainer = CreateProfileControlHome();
                else
                    profileWizardContainer = CreateProfileControlClientServer();

                // If the wizard controls are taller than the placeholder panel, panel1 moves down
                // and shrinks by the same amount, so its bottom edge stays put. For example, a
                // 60-pixel gallery in a 16-pixel placeholder gives an offset of 44: panel1 moves
                // down 44 and loses 44 of height. Smaller controls leave panel1 alone.
                int profileWizardContainerHeightOffset = profileWizardContainer.Height - pnlCreateProfile.Height;
                if (profileWizardContainerHeightOffset > 0)
                {
                    panel1.Top += profileWizardContainerHeightOffset;
                    panel1.Height -= profileWizardContainerHeightOffset;
                }

                profileWizardContainer.Location = new Point(0, 0);
                profileWizardContainer.Width = pnlCreateProfile.Width;

                // The placeholder takes the container's height first; Fill docking then keeps the
                // width in step when the page is resized.
                pnlCreateProfile.Height = profileWizardContainer.Height;
                profileWizardContainer.Dock = DockStyle.Fill;
                pnlCreateProfile.Controls.Add(profileWizardContainer);
                                                
                // Copies each time frame of the animated progress image into its own bitmap.
                // StateImageList then holds one image per frame, and the progress timer cycles
                // through them.
                Image pi = progressIndicator.Image;
                int frameCount = pi.GetFrameCount(System.Drawing.Imaging.FrameDimension.Time);
                Bitmap[] stateImages = new Bitmap[frameCount];
                for(int i = 0; i < frameCount; i++)
                {                    
                    pi.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Time, i);                    
                    stateImages[i] = new Bitmap(pi);
                }
                this.grid.StateImageList =  ImageListFactory.CreateImageList(16, System.Windows.Forms.Padding.Empty, stateImages );    

                // The small image list is laid out as error icon at 0, warning icon at 1, then
                // each provider icon at its position in ProviderNames.All plus 2. DoRefresh and
                // UpdateListViewItemsCallback compute indexes against this layout.
                Bitmap[] smallImages = new Bitmap[IconLoader.ProviderNames.All.Length + 2];
                smallImages[0] = IconHelper.GetSmallBitmap(MessageBoxIcon.Error);
                smallImages[1] = IconHelper.GetSmallBitmap(MessageBoxIcon.Warning);

                for (int i = 0; i < smallImages.Length - 2; i++)                
                    smallImages[i + 2] = IconLoader.Load(IconLoader.ProviderNames.All[i], 16);
                this.grid.SmallImageList = ImageListFactory.CreateSmallImageList(smallImages);

                // The all-users checkbox is offered only to administrators and never in the Home
                // product.
                chkAllUsers.Visible = isAdmin && (ProductInfo.ProductType != ProductType.Home);
                // This first refresh runs while _initializing is set, so no second refresh comes
                // from the checkbox handler.
                DoRefresh();
            }
            finally
            {
                _initializing = false;
            }
        }

        /// <summary>
        /// Builds the Home gallery. On archive pages the designer's e-mail address panel becomes
        /// the first group. The server wizards go into its Advanced drop-down menu instead of
        /// getting gallery buttons, and the loop below skips that group.
        /// </summary>
        private Control CreateProfileControlHome()
        {
            RalviRio.Controls.GalleryControl gallery = new RalviRio.Controls.GalleryControl();
                        
            IEnumerable<ProfileWizardGroup> wizardGroups;

            if (this.type == ProfileManagerType.Archive)
            {
                // Create the special "email account" wizard groups.
                GalleryGroup g0 = new GalleryGroup(StringResources.ProfMgrGroupEmailAccount);
                g0.Buttons.Add(pnlEmailAccountProfileWizard);
                // Moves the designer's hidden panel into the gallery and shows it there.
                pnlEmailAccountProfileWizard.Parent = gallery;
                pnlEmailAccountProfileWizard.Visible = true;                
                gallery.Groups.Add(g0);

                // Each server wizard becomes an item of ctxEmailAccountAdvanced. The wizard is
                // stored in Tag, which emailAccountAdvancedMenuItem_Click casts back and runs.
                foreach (ProfileWizardBase wizard in ProfileWizardManager.ArchiveProfileWizardGroup_Servers.Wizards)
                {
                    ToolStripMenuItem menuItem = new ToolStripMenuItem();
                    menuItem.Text = wizard.GetDisplayName();
                    menuItem.Click += emailAccountAdvancedMenuItem_Click;
                    menuItem.Tag = wizard;
                    menuItem.Image = IconLoader.Load(wizard.GetImageKey(), 16);
                    this.ctxEmailAccountAdvanced.Items.Add( menuItem );
                }

                wizardGroups = ProfileWizardManager.ArchiveProfileWizardGroups;
            }
            else
            {
                wizardGroups = ProfileWizardManager.ExportBackupProfileWizardGroups;
            }
            
            foreach (ProfileWizardGroup group in wizardGroups)
            {
                // Compared by reference so only the very group already put into the Advanced menu
                // is skipped.
                if( object.ReferenceEquals(group, ProfileWizardManager.ArchiveProfileWizardGroup_Servers) )
                    continue;

                GalleryGroup gg = new GalleryGroup(group.Title);
                                
                foreach (ProfileWizardBase wizard in group.Wizards)
                {
                    GalleryButton btn = new GalleryButton();
                    btn.BackColor = Color.Transparent;
                    btn.ForeColor = Color.Black;
                    btn.Image = IconLoader.Load(wizard.GetImageKey(), 16);
                    btn.Text = wizard.GetDisplayName();
                    btn.Click += wizardButton_Click;
                    // Sized after text and image are set, so the preferred size covers both.
                    btn.Size = btn.GetPreferredSize();
                    // wizardButton_Click casts this Tag back to the wizard it runs.
                    btn.Tag = wizard;                                        
                    gg.Buttons.Add(btn);
                                        
                }
                gallery.Groups.Add(gg);
            }

            // Populate runs once, after all groups and buttons have been added.
            gallery.Populate();
            return gallery;
        }
        
        /// <summary>
        /// Builds the client/server layout: one drop-down button per wizard group, placed left to
        /// right in a panel whose height is the button height.
        /// </summary>
        private Control CreateProfileControlClientServer()
        {            
            Panel container = new Panel();

            IEnumerable<ProfileWizardGroup> wizardGroups = (this.type == ProfileManagerType.Archive) ? ProfileWizardManager.ArchiveProfileWizardGroups : ProfileWizardManager.ExportBackupProfileWizardGroups;

            int dropDownButtonWidth = DpiScaler.Apply(32);
            int dropDownButtonMarginRight = DpiScaler.Apply(6);
            int dropDownButtonHeight = DpiScaler.Apply(23);
            int dropDownButtonMinimumWidth = DpiScaler.Apply(10);

            foreach (ProfileWizardGroup group in wizardGroups)
            {
                // All buttons get one common width: the widest measured title plus the arrow
                // width, but at least the scaled minimum of 10. For example, titles measuring 70
                // and 95 pixels with a 32-pixel arrow make every button 127 wide.
                dropDownButtonMinimumWidth = Math.Max(dropDownButtonMinimumWidth, TextRenderer.MeasureText(group.Title, this.Font).Width + dropDownButtonWidth);
            }
            
            int x = 0;
            
            foreach (ProfileWizardGroup group in wizardGroups)
            {
                ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
                
                foreach (ProfileWizardBase wizard in group.Wizards)
                {                    
                    ToolStripMenuItem menuItem = new ToolStripMenuItem();
                    menuItem.Text = wizard.GetDisplayName();
                    // Reuses the Advanced-menu handler, which only reads the wizard from Tag and
                    // runs it.
                    menuItem.Click += emailAccountAdvancedMenuItem_Click;
                    menuItem.Tag = wizard;
                    menuItem.Image = IconLoader.Load(wizard.GetImageKey(), 16);
                    contextMenuStrip.Items.Add(menuItem);
                }

                MSButton button = new MSButton();
                // The arrow image is taken from btnProfileCommands and right-aligned, so the title
                // sits to its left.
                button.Text = group.Title + "  ";                
                button.Location = new Point(x, 0);
                button.Width = dropDownButtonMinimumWidth;
                button.Height = dropDownButtonHeight;
                button.BackColor = SystemColors.Control;
                button.UseVisualStyleBackColor = true;
                button.Image = this.btnProfileCommands.Image;
                button.ImageAlign = ContentAlignment.MiddleRight;
                button.DropDown = contextMenuStrip;                
                container.Controls.Add(button);

                // The next button starts after this one's right edge plus the scaled margin.
                x = button.Right + dropDownButtonMarginRight;
            }

            container.Height = dropDownButtonHeight;
            return container;
        }

        #region Methods

        /// <summary>
        /// A null user asks for every user's profiles, and a user name asks for that user's only.
        /// Archive pages merge the 'I' and 'B' lists into one; export pages fetch 'E'. Any other
        /// page type throws.
        /// </summary>
        private ProfileInfo[] InternalRetrieveProfileList(bool allUsers)
        {
            string user = allUsers ? null : ClientContext.Current.UserName;
            ProfileList infoList;
            switch (this.type)
            {   
                case ProfileManagerType.Archive:

                    infoList = ClientContext.Current.Intf.ProfileList(user, 'I');
                    infoList.AddRange(ClientContext.Current.Intf.ProfileList(user, 'B'));
                    break;

                case ProfileManagerType.Export:

                    infoList = ClientContext.Current.Intf.ProfileList(user, 'E');
                    break;

                default:
                    
                    throw new InvalidOperationException();
            }
                        
            return infoList.ToArray();
        }

        private ProfileStatus[] InternalRetrieveProfileStatusList(bool allUsers)
        {
            string user = allUsers ? null : ClientContext.Current.UserName;
            // Uses the same type characters as InternalRetrieveProfileList and
            // DoProfileStatusListUpdateTimerTick; the three must stay in step, or rows will have
            // no status.
            char[] types = (this.type == ProfileManagerType.Archive) ? new char[] { 'I', 'B' } : new char[] { 'E' };
            return ClientContext.Current.Intf.ProfileStatusList(user, types);
        }

        /// <summary>
        /// The wizard returns null when cancelled. Its run flag is passed on as showEditor, so a
        /// wizard can ask for the editor to open before saving. The sender must be a GalleryButton
        /// whose Tag holds a wizard, or the casts throw.
        /// </summary>
        public void wizardButton_Click(object sender, EventArgs e)
        {
            bool run;
            Profile2 profile = ((ProfileWizardBase)((GalleryButton)sender).Tag).Run(this, out run);
            if (profile == null)
                return;
            AddProfile(profile, run);        
        }

        /// <summary>
        /// Same flow as wizardButton_Click, but for ToolStripMenuItem senders; used by both the
        /// Home Advanced menu and the client/server drop-down buttons.
        /// </summary>
        public void emailAccountAdvancedMenuItem_Click(object sender, EventArgs e)
        {
            bool run;
            Profile2 profile = ((ProfileWizardBase)((ToolStripMenuItem)sender).Tag).Run(this, out run);
            if (profile == null)
                return;
            AddProfile(profile, run);
        }

        /// <summary>
        /// Saves a new profile for the current user and returns false only when the editor is
        /// cancelled. The create-right check throws ServerAccessDeniedException before anything is
        /// saved. The server assigns the ID, the grid is reloaded with the new row selected, and
        /// then the Home product shows a message while other products start the profile if the
        /// editor requested a run.
        /// </summary>
        private bool AddProfile(Profile2 profile, bool showEditor)
        {
            UserRights permissionNeeded = (type == ProfileManagerType.Archive) ? UserRights.ModifyImportProfiles : UserRights.ModifyExportProfiles;
            if (!ClientContext.Current.UserInfo.IsAdminOrHasRights(permissionNeeded))
                throw new ServerAccessDeniedException(null);
            
            // Owner is always set to the current user, so pasted, dropped or preset profiles
            // become the caller's own even if they came from another user.
            profile.Owner = ClientContext.Current.UserName;

            if (showEditor)
            {
                profile = ProfileEditorDialog.ShowDialog(this, this.Host, profile);
                if (profile == null)
                    return false;
            }
            
            ProfileInfo info = profile.ToProfileInfo();
            string nameChecked = info.Name;
            // The name is passed by ref and the server may return a different one, which is copied
            // back so later messages use the stored name.
            profile.ProfileID = ClientContext.Current.Intf.ProfileAdd(profile.Owner, info.Type, info.Connector, ref nameChecked, info.Properties, info.ServerSideExecution);
            profile.Name = nameChecked;
                        
            // The refresh selects the new row by the ID the server just returned.
            DoRefresh(profile.ProfileID.Value);
            ImageListFactory.Focus(grid.InnerControl);

            // In the Home product RunRequested is not acted on here; only a confirmation message
            // is shown.
            if (ProductInfo.ProductType == ProductType.Home)
                MessageReporter.Information(this, StringResources.ProfMgrProfileCreated(profile.Name));
            else
            {
                if (profile.RunRequested)
                    this.DoProfileRun(new Profile2[] { profile });
            }
            
            return true;
        }
            
        private void DoRefresh()
        {
            DoRefresh(null);
        }

        /// <summary>
        /// Reloads both lists from the server on every call and sorts profiles by owner and name.
        /// Each ProfileInfo is turned into a Profile2; one that fails to convert is reported and
        /// left out, so a single bad profile does not empty the grid. Rows are keyed by ProfileID,
        /// and the status columns are filled in by UpdateListViewItemsCallback.
        /// </summary>
        private void DoRefresh(long? highlightProfileID)
        {
            bool allUsers = chkAllUsers.Checked;
            ProfileInfo[] profileInfoList = InternalRetrieveProfileList(allUsers);
            Array.Sort(profileInfoList, ProfileInfo.CompareByOwnerAndName);

            ProfileStatus[] profileStatusList = InternalRetrieveProfileStatusList(allUsers);
            // The host post-processes the status list before it is stored; the background poll
            // does the same, so both paths produce lists of the same shape.
            Host.PostProcessProfileStatusList(profileStatusList);
            this._profileStatusList = profileStatusList;
                        
            IServerContext context = new RpcProfileAdapter(ClientContext.Current);

            List<Profile2> profileList = new List<Profile2>();
            foreach (ProfileInfo info in profileInfoList)
            {
                // A failure reports the exception once per bad profile and continues with the
                // rest.
                try
                {
                    profileList.Add(Profile2.FromProfileInfo(context, info));
                }
                catch (Exception ex)
                {
                    MessageReporter.Exception(this, ex);
                }
            }
            this._profileList = profileList.ToArray();
                                    
            grid.Rows.Clear();            
            foreach (Profile2 profile in _profileList)
            {                
                // IndexOf returns -1 for an unknown key, giving 0; a key at position k gives k +
                // 1. The callback adds one more, so provider 3 ends up at small image 5, which is
                // All[3]. An unknown key ends up at 1, the warning image.
                int imageIndex = 1 + Array.IndexOf(IconLoader.ProviderNames.All, profile.GetImageKey());

                string name;
                // With all users shown, names are prefixed by owner, for example "alice: Nightly".
                if (allUsers)
                    name = profile.Owner + ": " + profile.Name;
                else
                    name = profile.Name;
                
                // Each row holds the ID as key, the image index, state image -1 (no animation),
                // then name, last run and last result. The last two columns start empty and are
                // filled by the callback.
                grid.Rows.Add(profile.ProfileID.Value, imageIndex, -1, new string[] { name, string.Empty, string.Empty });
            }

            // Populate runs the callback after the rows exist, so status columns and icons are
            // filled in the same pass.
            grid.Populate(delegate()
                            { grid.UpdateListViewItems(UpdateListViewItemsCallback); });

            // Updates the status text for whatever the right pane shows before the selection is
            // restored below.
            UpdateUI_Status(false);

            // Restoring the selection can raise SelectedKeyChanged, which runs UpdateUI and may
            // rebuild the right pane.
            if (highlightProfileID != null)
                grid.SelectedKey = highlightProfileID.Value;
                        
        }

        /// <summary>
        /// Updates the right pane's status section only when it shows a single profile, looking its
        /// status up by ID. If the status is missing, the labels keep their old text. A running
        /// profile reads "running" plus a suffix: a percentage such as " (42%)", or the waiting
        /// text when the percentage is -1. With a null percentage there is no suffix.
        /// </summary>
        private void UpdateUI_Status(bool includeGrid)
        {

            // The poll passes true so that grid icons and columns are redrawn as well; callers
            // that have just populated the grid pass false.
            if (includeGrid)
                grid.UpdateListViewItems(UpdateListViewItemsCallback);

            if (this._rightPaneProfileID >= 0)
            {
                ProfileStatus status = Array.Find(_profileStatusList, delegate(ProfileStatus m) { return m.ProfileID == _rightPaneProfileID; });
                if (status != null)
                {
                    string runningState;
                    if (status.IsRunning)
                    {
                        runningState = StringResources.ProfMgrStatusRunning;
                        if (status.ProgressPercentage != null)
                        {
                            if (status.ProgressPercentage.Value != -1)
                                runningState += " (" + status.ProgressPercentage.Value.ToString() + "%)";
                            else
                                runningState += " (" + StringResources.ProfMgrStatusWaiting + ")";
                        }
                    }
                    else
                        runningState = StringResources.ProfMgrStatusNotRunning;

                    lblProfileStatus.Text = runningState;
                    // The Run button is disabled while this profile runs, so it cannot be started
                    // twice from the pane.
                    btnProfileRun.Enabled = !status.IsRunning;
                    
                    string lastRunState;
                    if (status.LastCompleteTime != null)
                    {
                        string resultType = ResultFormatter.FormatShort(status.LastResultType);
                        // The UTC completion time is converted to local time before the date
                        // check. A run that finished today is shown with time only; older runs
                        // show date and time.
                        DateTime lastRunT = status.LastCompleteTime.Value.ToLocalTime();
                        if (lastRunT.Date == DateTime.Now.Date)
                            lastRunState = StringResources.ProfMgrLastResultToday(resultType, lastRunT.ToShortTimeString());
                        else
                            lastRunState = StringResources.ProfMgrLastResult(resultType, lastRunT.ToShortDateString(), lastRunT.ToShortTimeString());
                    }
                    else
                        lastRunState = StringResources.ProfMgrLastResultNotAvailable;

                    lblProfileLastRun.Text = lastRunState;
                    // Details are available only once a run has completed.
                    btnProfileLastResultDetails.Enabled = (status.LastCompleteTime != null);
                }
            }

            // Always re-laid out, because the auto-sized status labels may have changed height
            // with their new text.
            LayoutProfileInfoContainer();
        }

        /// <summary>
        /// Stacks the pane's rows from the summary title's current top downward. Each call is one
        /// row, and controls passed together share a row, side by side. Changing this order changes
        /// the pane's order.
        /// </summary>
        private void LayoutProfileInfoContainer()
        {
            int top = lblProfileSummaryTitle.Top;
            LayoutProfileInfoContainer( ref top, lblProfileSummaryTitle );
            LayoutProfileInfoContainer( ref top, pnlProfileSummary );            
            LayoutProfileInfoContainer( ref top, btnProfileProperties, btnProfileCommands );
            LayoutProfileInfoContainer( ref top, lblProfileStatusTitle );
            LayoutProfileInfoContainer( ref top, lblProfileStatus );
            LayoutProfileInfoContainer( ref top, btnProfileRun );
            LayoutProfileInfoContainer( ref top, lblProfileLastRunTitle );
            LayoutProfileInfoContainer( ref top, lblProfileLastRun );            
            LayoutProfileInfoContainer( ref top, btnProfileLastResultDetails, btnProfileAllResults );
        }

        /// <summary>
        /// Gives every control in the row the same Top, then advances top by the tallest control
        /// plus 8 scaled pixels. For example, two 23-pixel buttons at top 140 move the next row to
        /// 171 at 96 DPI.
        /// </summary>
        private void LayoutProfileInfoContainer(ref int top, params Control[] controls)
        {
            int maxHeight = 0;
            foreach (Control control in controls)
            {
                control.Top = top;
                maxHeight = Math.Max(maxHeight, control.Height);
            }
            top += (maxHeight + DpiScaler.Apply(8));
        }

        /// <summary>
        /// row.Key is the ProfileID set in DoRefresh. Rows without a status entry are left
        /// untouched. Running rows show the current animation frame; others get -1, no state image.
        /// </summary>
        private void UpdateListViewItemsCallback(SimpleDataGrid.SimpleDataGridRow row, ListViewItem item)
        {            
            long profileID = (long)(row.Key);

            ProfileStatus status = Array.Find(this._profileStatusList, delegate(ProfileStatus m) { return m.ProfileID == profileID; });
            if (status != null)
            {
                if(status.IsRunning)                
                    item.StateImageIndex = this._currentProgressIndicatorImageIndex;
                else
                    item.StateImageIndex = -1;
                
                // The completion time is shown in local time; both text columns are cleared when
                // there is no value, so stale text from an earlier status is not left behind.
                if (status.LastCompleteTime != null)
                {
                    DateTime lastRunTime = status.LastCompleteTime.Value.ToLocalTime();
                    item.SubItems[1].Text = lastRunTime.ToShortDateString() + " " + lastRunTime.ToShortTimeString();
                }
                else
                    item.SubItems[1].Text = string.Empty;

                if (status.LastResultType != ManagedWorkerResultType.None)
                    item.SubItems[2].Text = ResultFormatter.FormatShort(status.LastResultType);
                else
                    item.SubItems[2].Text = string.Empty;


                // Error-type results take image 0 and warning-type or cancelled results take image
                // 1. Any other result shows the provider icon through row.ImageIndex + 1, using
                // the layout built in Initialize.
                switch (status.LastResultType)
                {
                    case ManagedWorkerResultType.CompletedWithErrors:
                    case ManagedWorkerResultType.Failed:
                    case ManagedWorkerResultType.Disconnected:
                    case ManagedWorkerResultType.ThreadAbort:
                        item.ImageIndex = 0;
                        break;

                    case ManagedWorkerResultType.CompletedWithWarnings:
                    case ManagedWorkerResultType.Cancelled:
                        item.ImageIndex = 1;
                        break;

                    default:
                        item.ImageIndex = row.ImageIndex + 1;
                        break;
                }
            }            
        }

        /// <summary>
        /// Activating grid items runs every selected profile, the same as the Run command.
        /// </summary>
        private void grid_ItemActivate(object sender, EventArgs e)
        {
            Profile2[] info = GetSelectedProfiles();
            if (info.Length > 0)
                DoProfileRun(info);
        }
                
        /// <summary>
        /// Checks run in order: licence (archive pages only), Home per-connector limits, run
        /// rights, then each profile in turn. Any failure before the loop stops everything. Inside
        /// the loop, a declined warning or an automatic server profile stops the loop, while
        /// profiles already started keep running.
        /// </summary>
        private void DoProfileRun(Profile2[] profiles)
        {
            // Only archive pages require a valid licence; export runs skip this check.
            if (this.type == ProfileManagerType.Archive && ClientContext.Current.ValidLicense == null)
                throw new UserErrorException(RalviRio.Client.StringResources.LicenseExpired);

            if (ProductInfo.ProductType == ProductType.Home)
            {
                // The Home limit check only happens when an 'I' profile is among those run. The
                // current user's 'I' profiles are fetched once and counted per connector.
                if (Array.FindIndex(profiles, (Profile2 m) => { return m.Type == 'I'; }) != -1)
                {                   
                    ProfileList pList = ClientContext.Current.Intf.ProfileList(ClientContext.Current.UserName, 'I');

                    // Each connector is checked once even when several selected profiles share it;
                    // connectors not found in the registry are skipped.
                    HashSet<string> connectors = new HashSet<string>();
                    foreach (Profile2 profile in from x in  profiles where x.Type == 'I' select x)                    
                    {
                        string connector = profile.ToProfileInfo().Connector;
                        Connector connBase = ConnectorRegistry.GetConnector(connector, false);
                        if (connBase == null)
                            continue;
                        if (!connectors.Add(connector))
                            continue;

                        // The count covers all of the user's stored 'I' profiles for that
                        // connector, not just the selected ones. With a limit of 1, two stored
                        // profiles give 2 > 1 and throw; exactly one passes.
                        int cpCount = connBase.ProfileCount(pList);
                        if (cpCount <= connBase.HomeImportProfileLimitation)
                            continue;

                        throw new UserErrorException(RalviRio.Client.StringResources.HomeMaxProfilesExceeded(connBase.HomeImportProfileLimitation, connBase.GetDisplayName()));
                    }
                }
            }
                
            UserRights permissionNeeded = (this.type == ProfileManagerType.Archive) ? UserRights.Import : UserRights.Export;
            if (!ClientContext.Current.UserInfo.IsAdminOrHasRights(permissionNeeded))
                throw new ServerAccessDeniedException(null);


            foreach (Profile2 profile in profiles)
            {

                // The other-user warning applies only to archive pages. Declining it returns at
                // once, and the remaining profiles are not started.
                if (this.type == ProfileManagerType.Archive && !DisplayRunForOtherUsersWarningIfNeeded(profile))
                    return;

                profile.CheckExecutionTypeConsistency();
                // Server-side profiles are started on the server, and the returned key is
                // registered with the host so it can track them. Automatic ones are refused. Other
                // profiles create a local worker that the host runs.
                if (profile.RunOnServerSide)
                {
                    if (profile.ServerSideExecution.Automatic)
                        throw new UserErrorException(StringResources.ProfMgrCantRunAutomaticProfile);

                    MSBinaryString key = ClientContext.Current.Intf.ServerWorkerRunProfile(profile.ProfileID.Value, true, DebugLog.Enabled);
                    Host.RegisterRunningServerWorker(key, profile.ProfileID);
                }
                else
                {
                    ProfileWorker worker = profile.CreateWorker();
                    Host.RunWorker(worker, profile.ProfileID);
                }
                
            }
        }        

        /// <summary>
        /// The clipboard format depends on the page type, so an archive profile cannot be pasted
        /// into the export page or the other way round. An unknown type throws.
        /// </summary>
        private string GetClipboardFormat()
        {
            switch (this.type)
            {
                case ProfileManagerType.Archive:
                    return "RalviRioImportProfile3";

                case ProfileManagerType.Export:
                    return "RalviRioExportProfile3";
                
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Returns null unless exactly one row is selected, so single-profile commands do nothing
        /// for zero or several rows.
        /// </summary>
        private Profile2 GetSelectedProfile()
        {
            Profile2[] profileList = GetSelectedProfiles();
            if (profileList.Length == 1)
                return profileList[0];

            return null;
        }

        /// <summary>
        /// Maps every selected grid key back to its Profile2 in _profileList, in the grid's
        /// selection order. If a key has no matching profile, it throws instead of returning a null
        /// entry.
        /// </summary>
        private Profile2[] GetSelectedProfiles()
        {
            object[] keys = grid.SelectedKeys;

            Profile2[] info = new Profile2[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                long profileID = (long)(keys[i]);
                info[i] = Array.Find(_profileList, delegate(Profile2 m) { return m.ProfileID == profileID; });
                if (info[i] == null)
                    throw new Exception("Profile not found in the grid's underlying list.");
            }

            return info;
        }
        
        #endregion

        #region Actions

        private void miProfileRun_Click(object sender, EventArgs e)
        {
            Profile2[] info = GetSelectedProfiles();            
            if (info.Length > 0)
                DoProfileRun(info);
        }

        private void miProfileDelete_Click(object sender, EventArgs e)
        {
            Profile2[] info = GetSelectedProfiles();
            if (info.Length > 0)
                DoProfileDelete(info);
        }

        /// <summary>
        /// The confirmation names the profile when there is one, and gives the count for several.
        /// OK deletes each profile that has an ID, one server call apiece, then reloads once.
        /// </summary>
        private void DoProfileDelete(Profile2[] profiles)
        {
            string confirmMessage;
            if (profiles.Length == 1)
                confirmMessage = StringResources.ProfMgrConfirmDelete(profiles[0].Name);
            else
                confirmMessage = StringResources.ProfMgrConfirmDeleteMultiple(profiles.Length);
                                            
            if(MessageBox.Show(this, confirmMessage, "RalviRio", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                return;
                        
            foreach (Profile2 profile in profiles)
            {
                if (profile.ProfileID != null)
                    ClientContext.Current.Intf.ProfileDelete(profile.ProfileID.Value);
            }
            DoRefresh();
        }

        private void miProfileProperties_Click(object sender, EventArgs e)
        {
            Profile2 info = GetSelectedProfile();
            if (info == null)
                return;
                        
            DoProfileProperties(info);
        }
        
        private void miProfileRename_Click(object sender, EventArgs e)
        {
            Profile2 info = GetSelectedProfile();
            if (info == null)
                return;
                                    
            DoProfileRename(info);
        }

        /// <summary>
        /// The owner change works from the ID alone; DoProfileChangeUserName reloads the profile
        /// from the server.
        /// </summary>
        private void miProfileChangeUserName_Click(object sender, EventArgs e)
        {
            Profile2 info = GetSelectedProfile();
            if (info == null || info.ProfileID == null)
                return;

            DoProfileChangeUserName(info.ProfileID.Value);
        }

        /// <summary>
        /// Opens the editor on the selected profile and sends back only its Properties and
        /// server-side execution settings, under the original ID; name and owner are not sent.
        /// After the reload, a run requested in the editor starts the edited profile.
        /// </summary>
        private void DoProfileProperties(Profile2 profile)
        {
            if (profile == null)
                throw new ArgumentNullException("profile");

            if (profile.ProfileID == null)
                throw new ArgumentNullException("ProfileID");

            Profile2 profileNew = ProfileEditorDialog.ShowDialog(this, this.Host, profile);
            if (profileNew == null)
                return;

            ProfileInfo info = profileNew.ToProfileInfo();
            ClientContext.Current.Intf.ProfileUpdate(profile.ProfileID.Value, info.Properties, info.ServerSideExecution);
            DoRefresh();
            if (profileNew.RunRequested)
                this.DoProfileRun(new Profile2[] { profileNew });
        }

        private void DoProfileRename(Profile2 profile)
        {
            if (profile == null)
                throw new ArgumentNullException("profile");

            if (profile.ProfileID == null)
                throw new ArgumentNullException("ProfileID");
                                    
            // InputBox returns null on cancel, which leaves the profile unchanged.
            string newName = InputBox.Show(this, StringResources.ProfMgrRenamePrompt, profile.Name, null, null, false);
            if (newName == null)
                return;

            // The server may adjust the requested name; the reload shows whatever name was stored.
            ClientContext.Current.Intf.ProfileRename(profile.ProfileID.Value, ref newName);
            DoRefresh();
        }

        /// <summary>
        /// Reloads the profile from the server and lets the user pick a new owner from all users,
        /// sorted case-insensitively by name. For 'E' profiles, users flagged IsCloudArchiveAdmin
        /// are left out. Picking the current owner (ignoring case) does nothing.
        /// </summary>
        private void DoProfileChangeUserName(long profileID)
        {
            ProfileInfo info = ClientContext.Current.Intf.ProfileGetInfo(profileID);
            string owner = info.Owner;

            UserInfoList users = ClientContext.Current.Intf.UserList(false, false);

            if (info.Type == 'E')
            {
                var users1 = from u in users where !u.IsCloudArchiveAdmin select u;
                users = new UserInfoList();
                users.AddRange(users1);
            }

            users.Sort(delegate(UserInfo a, UserInfo b) { return string.Compare(a.UserName, b.UserName, StringComparison.CurrentCultureIgnoreCase); });

            UserInfo selUser = UserBrowserDialog.ShowDialog(this, users);
            if (selUser == null)
                return;

            string newOwner = selUser.UserName;
            if (string.Compare(newOwner, owner, StringComparison.InvariantCultureIgnoreCase) == 0)
                return;

            // Only import profiles are adjusted. If the single target archive is the old owner's
            // own folder, the target folder is rewritten before ownership moves. In the
            // ServiceProviderEdition, with a new owner starting with "$", the old owner is kept as
            // the explicit target; otherwise the target is set to null.
            ImportProfile2 profile = Profile2.FromProfileInfo(new RpcProfileAdapter(ClientContext.Current), info) as ImportProfile2;
            if (profile != null)
            {
                if (profile.ProfileHasSingleTargetArchive && string.Equals(profile.EffectiveTargetUserFolder, owner, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (ClientContext.Current.ProductType == ProductType.ServiceProviderEdition && newOwner.StartsWith("$", StringComparison.Ordinal))
                        profile.TargetUserFolder = owner;
                    else
                        profile.TargetUserFolder = null;
                    
                    ProfileInfo info2 = profile.ToProfileInfo();
                    // This update is sent before ProfileChangeUserName, so the profile's settings
                    // are already rewritten when ownership changes.
                    ClientContext.Current.Intf.ProfileUpdate(profileID, info2.Properties, info2.ServerSideExecution);
                }
            }            
                        
            ClientContext.Current.Intf.ProfileChangeUserName(profileID, newOwner);
            DoRefresh();
        }

        #endregion
        #region DragDrop

        /// <summary>
        /// Drag and drop works only on archive pages. The Copy effect is offered only when exactly
        /// one file system path is dragged.
        /// </summary>
        private void grid_DragEnter(object sender, DragEventArgs e)
        {
            if (this.type != ProfileManagerType.Archive)
                return;
            
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (paths != null && paths.Length == 1)
                    e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Repeats the DragEnter checks and passes the single path to AcceptFile.
        /// </summary>
        private void grid_DragDrop(object sender, DragEventArgs e)
        {
            if (this.type != ProfileManagerType.Archive)
                return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (paths != null && paths.Length == 1)
                    AcceptFile(paths[0]);
            }
        }

        /// <summary>
        /// ImportProfileFromFileOrDirectory.Create returns null for a path it cannot use, which
        /// only plays the system Hand sound. A returned profile without a name is named after the
        /// file and run at once, without being added to the list. A named profile is added without
        /// opening the editor. Any exception is reported, not thrown.
        /// </summary>
        private void AcceptFile(string path)
        {
            try
            {                
                Profile2 profile = ImportProfileFromFileOrDirectory.Create(path);
                if (profile == null)
                    System.Media.SystemSounds.Hand.Play();
                else
                {
                    if (profile.Name == null)
                    {
                        profile.Name = PathHelper.SafeGetFileName(path);
                        DoProfileRun(new Profile2[] { profile });
                    }
                    else
                        AddProfile(profile, false);
                }
            }
            catch (Exception ex)
            {
                MessageReporter.Exception(this, ex);
            }
        }

        #endregion
        #region Clipboard

        /// <summary>
        /// Cut copies the profile to the clipboard and then deletes it on the server at once,
        /// without the confirmation that Delete asks for.
        /// </summary>
        private void miProfileCut_Click(object sender, EventArgs e)
        {
            Profile2 info = GetSelectedProfile();
            if (info == null)
                return;

            InternalCopy(info);
            ClientContext.Current.Intf.ProfileDelete(info.ProfileID.Value);
            DoRefresh();
        }

        private void miProfileCopy_Click(object sender, EventArgs e)
        {
            Profile2 info = GetSelectedProfile();
            if (info == null)
                return;
                        
            InternalCopy(info);
        }

        /// <summary>
        /// Serializes the profile's ProfileInfo with a BinaryWriter into memory and puts the bytes
        /// on the clipboard under this page type's format; miProfilePaste_Click reverses it.
        /// </summary>
        private void InternalCopy(Profile2 profile)
        {
            ProfileInfo info = profile.ToProfileInfo();

            MemoryStream ms = new MemoryStream();
            info.Serialize(new BinaryWriter(ms));

            Clipboard.SetData(GetClipboardFormat(), ms.ToArray());
        }

        private void miProfilePaste_Click(object sender, EventArgs e)
        {
            // Paste does nothing unless the clipboard holds this page type's format.
            if (!Clipboard.ContainsData(GetClipboardFormat()))
                return;

            MemoryStream ms = new MemoryStream((byte[])Clipboard.GetData(GetClipboardFormat()));
            ms.Seek(0, SeekOrigin.Begin);

            // The bytes are read back as ProfileInfo and rebuilt against the current connection.
            // AddProfile then sets the current user as owner, and the server may change the name.
            ProfileInfo info = ProfileInfo.Deserialize(new BinaryReader(ms));
            Profile2 profile = Profile2.FromProfileInfo(new RpcProfileAdapter(ClientContext.Current), info);
            AddProfile(profile, false);
        }

        #endregion
        #region Schedule

        /// <summary>
        /// Scheduling needs exactly one selected profile.
        /// </summary>
        private void miProfileSchedule_Click(object sender, EventArgs e)
        {
            Profile2 info = GetSelectedProfile();
            if (info == null)
                return;

            DoProfileSchedule(info);
        }

        private void miProfileOpenScheduledTasks_Click(object sender, EventArgs e)
        {
            // Opens the Windows scheduled tasks applet through control.exe.
            Process.Start("control.exe", "schedtasks");
        }

        /// <summary>
        /// Shows the same other-user warning as a run, then passes the current user's MFA status to
        /// the scheduling wizard. The Scheduled Tasks page opens only when the wizard reports
        /// success.
        /// </summary>
        private void DoProfileSchedule(Profile2 profile)
        {
            if (!DisplayRunForOtherUsersWarningIfNeeded(profile))
                return;

            ActivationState mfaStatus = ClientContext.Current.Intf.UserGetInfo(ClientContext.Current.UserName, false, false).MFAStatus;
            if (TaskSchedulerWizardDialog.ShowToolDialog(this, profile, mfaStatus))
                this.Host.OpenPage(WellKnownPage.ScheduledTasks);
        }

        #endregion

        #region Commands - Page

        private void btnRun_Click(object sender, EventArgs e)
        {
            Profile2[] info = GetSelectedProfiles();
            if (info.Length > 0)
                DoProfileRun(info);
        }

        private void btnProfileProperties_Click(object sender, EventArgs e)
        {
            Profile2 profile = GetSelectedProfile();
            if (profile != null)
                DoProfileProperties(profile);
        }

        #endregion
        #region Events - Page

        /// <summary>
        /// Ignored during Initialize, which refreshes once itself after setting up the checkbox.
        /// </summary>
        private void chkAllUsers_CheckedChanged(object sender, EventArgs e)
        {
            if (_initializing)
                return;
            DoRefresh();
        }

        /// <summary>
        /// Returns false only when the user declines the warning. It applies to import profiles
        /// with a single target archive that cannot run as any Windows user. Their target folder,
        /// or the owner if none is set, is compared with the current user name, ignoring case. On a
        /// mismatch a warning with Cancel as default asks for OK.
        /// </summary>
        private bool DisplayRunForOtherUsersWarningIfNeeded(Profile2 profile)
        {
            ImportProfile2 aProfile = profile as ImportProfile2;
            if (aProfile != null && aProfile.ProfileHasSingleTargetArchive)
            {
                if (!profile.CanRunAsAnyWindowsUser)
                {                                                    
                    string profileOwner = aProfile.TargetUserFolder ?? aProfile.Owner;
                    if (string.Compare(ClientContext.Current.UserName, profileOwner, StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        if (MessageBox.Show(this, RalviRio.Client.StringResources.ImportCantBeRunAsAnyWinUser(profile.GetDisplayName(), profileOwner, SystemInformation.UserDomainName + @"\" + SystemInformation.UserName), "RalviRio", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.OK)
                            return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region UI synchronization

        private void grid_SelectedKeyChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }
                        
        /// <summary>
        /// Recomputes every command's state from the current selection and the user's effective
        /// rights, then rebuilds the right pane only when the selected ID or version changed. It
        /// runs on every selection change.
        /// </summary>
        private void UpdateUI()
        {
            bool isAdmin = ClientContext.Current.UserInfo.IsAdmin;
            UserRights rights = ClientContext.Current.UserEffectiveRights;

            bool isHome = (ProductInfo.ProductType == ProductType.Home);

            Profile2[] selected = GetSelectedProfiles();
            int selCount = selected.Length;
            
            bool canRead;
            bool canModify;
            if (this.type == ProfileManagerType.Archive)
            {
                // Rights are flag tests against the effective rights: read and modify use separate
                // flags per page type.
                canRead = (rights & UserRights.Import) == UserRights.Import;
                canModify = (rights & UserRights.ModifyImportProfiles) == UserRights.ModifyImportProfiles;
            }
            else
            {
                canRead = (rights & UserRights.Export) == UserRights.Export;
                canModify = (rights & UserRights.ModifyExportProfiles) == UserRights.ModifyExportProfiles;
            }

            // contains_NoSSX is true when no selected profile lacks ServerSideExecution;
            // contains_SSX is true when no selected profile has it. With nothing selected, both
            // are true.
            bool contains_NoSSX = Array.FindIndex(selected, delegate(Profile2 m) { return m.ServerSideExecution == null; }) == -1;
            bool contains_SSX = Array.FindIndex(selected, delegate(Profile2 m) { return m.ServerSideExecution != null; }) == -1;

            // isModal is true when at least one selected profile runs client-side, which shows the
            // scheduling items. isServerside is true when all selected profiles are server-side,
            // which shows the execution-mode items. A mixed selection gives isModal true and
            // isServerside false; neither applies in Home.
            bool isModal = !contains_NoSSX && !isHome;
            bool isServerside = contains_NoSSX && !isHome;

            bool canRun = canRead && selCount > 0;

            // Scheduling needs a login other than external authentication and exactly one selected
            // profile, which must be client-side, plus read rights. In the ServiceProviderEdition
            // the user name must also not start with "$".
            bool canSchedule = !(ClientContext.Current.UsedAuthentication == Authentication.AuthenticationMethod.ExternalAuth) && contains_SSX && canRead && selCount == 1 && (ClientContext.Current.ProductType != ProductType.ServiceProviderEdition || !ClientContext.Current.UserName.StartsWith("$", StringComparison.Ordinal));

            miProfileRun.Enabled = canRun;
            miProfileScheduleSeparator.Visible = isModal;
            miProfileSchedule.Visible = isModal;
            miProfileSchedule.Enabled = canSchedule;
            miProfileOpenScheduledTasks.Visible = isModal;
            miProfileOpenScheduledTasks.Enabled = canSchedule;

            // The desktop shortcut command exists only on the Home archive page.
            this.miProfileCreateShortcutOnDesktop.Visible = isHome && (this.type == ProfileManagerType.Archive);
            this.miProfileCreateShortcutOnDesktopSeparator.Visible = isHome && (this.type == ProfileManagerType.Archive);

            if (isServerside)
            {
                miProfileSsxSeparator.Visible = true;

                // isServerside guarantees every selected profile has ServerSideExecution here.
                // Automatic is checked only when none of them is manual, and Manual only when none
                // is automatic. Automatic needs modify and read rights; Manual needs modify rights
                // only.
                miProfileSsxAutomatic.Checked = (selCount > 0 && Array.FindIndex(selected, delegate(Profile2 m) { return m.ServerSideExecution.Automatic == false; }) == -1);
                miProfileSsxAutomatic.Enabled = (selCount > 0 && canModify && canRead);
                miProfileSsxAutomatic.Visible = true;

                miProfileSsxManual.Checked = (selCount > 0 && Array.FindIndex(selected, delegate(Profile2 m) { return m.ServerSideExecution.Automatic == true; }) == -1);
                miProfileSsxManual.Enabled = (selCount > 0 && canModify);
                miProfileSsxManual.Visible = true;
            }
            else
            {
                miProfileSsxSeparator.Visible = false;
                miProfileSsxAutomatic.Visible = false;
                miProfileSsxManual.Visible = false;
            }

            miProfileCut.Enabled = canModify && (selCount == 1);
            miProfileCopy.Enabled = canModify && (selCount == 1);
            // The clipboard is checked on every selection change, so Paste availability follows
            // what was copied most recently.
            miProfilePaste.Enabled = canModify && Clipboard.ContainsData(GetClipboardFormat());
            miProfileDelete.Enabled = canModify && (selCount > 0);
            // Changing the owner needs admin rights and a single selection; the item is hidden in
            // Home.
            miProfileChangeUserName.Enabled = selCount == 1 && isAdmin;
            miProfileChangeUserName.Visible = !isHome;
            miProfileRename.Enabled = canModify && (selCount == 1);
            miProfileProperties.Enabled = canModify && (selCount == 1);
                        
            // No selection and several selected rows each use a sentinel ID with version 0. A
            // single row uses its real ID and Version, so reselecting the same unchanged profile
            // skips the rebuild.
            long newID;
            long newVersion;
            if (selected.Length == 0)
            {
                newID = RightPaneProfileID_None;
                newVersion = 0;
            }
            else if (selected.Length == 1)
            {
                newID = selected[0].ProfileID.Value;
                newVersion = selected[0].Version.Value;
            }
            else
            {
                newID = RightPaneProfileID_Multiple;
                newVersion = 0;
            }

            if (newID != _rightPaneProfileID || newVersion != _rightPaneProfileVersion)
            {
                _rightPaneProfileID = newID;
                _rightPaneProfileVersion = newVersion;

                // The pane keeps a profile only for a single selection; the sentinels leave it
                // null.
                if(_rightPaneProfileID >= 0)
                    _rightPaneProfile = selected[0];
                else
                    _rightPaneProfile = null;
                
                UpdateUI_RightPane();
            }            
        }

        /// <summary>
        /// Collects the controls that should be visible, then applies visibility to every child of
        /// profileInfoContainer. One profile shows icon, name, a rebuilt summary and all buttons.
        /// Several show only a page-type icon and a text, and none hides everything. The status
        /// section is refreshed before visibility is applied.
        /// </summary>
        private void UpdateUI_RightPane()
        {
               
            Profile2 profile = _rightPaneProfile;
            
            List<Control> controlsVisible = new List<Control>();
            if (_rightPaneProfileID >= 0)
            {
                picProfile32px.Image = IconLoader.Load(profile.GetImageKey(), 32);
                controlsVisible.Add(picProfile32px);

                lblProfileName.Text = profile.Name;
                controlsVisible.Add(lblProfileName);

                // The summary is rebuilt from scratch. Each non-null summary field adds an
                // icon-and-text row followed by 4 scaled pixels of spacing.
                pnlProfileSummary.Controls.Clear();
                int top = 0;
                int space = DpiScaler.Apply(4);
                ArchiveSettings summary = profile.GetSummary();

                if (summary.Mailbox != null)
                {
                    InternalCreateProfileSummaryItem(ref top, Icons.Mailbox16, summary.Mailbox);
                    top += space;
                }

                if (summary.ArchiveMailbox != null)
                {
                    InternalCreateProfileSummaryItem(ref top, Icons.CabinetOpen16, summary.ArchiveMailbox);
                    top += space;
                }

                if (summary.Folders != null)
                {
                    InternalCreateProfileSummaryItem(ref top, Icons.Folder16, summary.Folders);
                    top += space;
                }

                if (summary.Users != null)
                {
                    InternalCreateProfileSummaryItem(ref top, Icons.Users16, summary.Users);
                    top += space;
                }

                // The target folder row is never shown in the Home product.
                if (summary.TargetFolder != null && ProductInfo.ProductType != ProductType.Home)
                {
                    InternalCreateProfileSummaryItem(ref top, Icons.User16, summary.TargetFolder);
                    top += space;
                }

                if (summary.DeleteCondition != null)
                {
                    InternalCreateProfileSummaryItem(ref top, Icons.Delete16, summary.DeleteCondition);
                    top += space;
                }                

                if (summary.Protocol != null)
                {
                    InternalCreateProfileSummaryItem(ref top, Icons.Microsoft36516, summary.Protocol);
                    top += space;
                }
                                
                // Removes the spacing after the last row and never goes below zero. For example,
                // rows ending at 17 and 38 leave top at 42, giving a height of 38; with no rows
                // the height is 0.
                pnlProfileSummary.Height = Math.Max(0, top - space);
                
                controlsVisible.Add(lblProfileSummaryTitle);
                controlsVisible.Add(pnlProfileSummary);
                controlsVisible.Add(btnProfileProperties);
                controlsVisible.Add(btnProfileCommands);

                controlsVisible.Add(lblProfileStatusTitle);
                controlsVisible.Add(lblProfileStatus);
                controlsVisible.Add(btnProfileRun);

                controlsVisible.Add(lblProfileLastRunTitle);
                controlsVisible.Add(lblProfileLastRun);
                controlsVisible.Add(btnProfileLastResultDetails);
                controlsVisible.Add(btnProfileAllResults);
            }
            else if (_rightPaneProfileID == RightPaneProfileID_Multiple)
            {
                picProfile32px.Image = this.type == ProfileManagerType.Archive ? Icons.Import32 : Icons.Export32;
                controlsVisible.Add(picProfile32px);

                lblProfileName.Text = StringResources.ProfMgrMultipleProfilesSelected;
                controlsVisible.Add(lblProfileName);
            }
            
            UpdateUI_Status(false);
        
            foreach (Control c in profileInfoContainer.Controls)
                c.Visible = controlsVisible.Contains(c);
        }

        /// <summary>
        /// Adds a 16-pixel icon at the left and a wrapping label 22 scaled pixels in. Fixed minimum
        /// and maximum widths (panel width minus 22) make AutoSize grow the label only in height.
        /// top moves to the lower of the two bottoms; a 26-pixel label at top+1 gives top+27, below
        /// the icon's top+16.
        /// </summary>
        private void InternalCreateProfileSummaryItem(ref int top, Image image, string text)
        {
            PictureBox col1 = new PictureBox();
            col1.SizeMode = PictureBoxSizeMode.StretchImage;            
            col1.Size = new Size(DpiScaler.Apply(16), DpiScaler.Apply(16));            
            col1.Image = image;
            col1.Location = new Point(0, top);
            pnlProfileSummary.Controls.Add(col1);

            MSLabel col2 = new MSLabel();
            col2.Font = pnlProfileSummary.Font;
            col2.UseMnemonic = false;
            col2.MinimumSize = new Size(pnlProfileSummary.Width - DpiScaler.Apply(22), 0);
            col2.MaximumSize = new Size(pnlProfileSummary.Width - DpiScaler.Apply(22), 0);
            col2.Location = new Point(DpiScaler.Apply(22), top + DpiScaler.Apply(1));            
            col2.Text = text;
            col2.AutoSize = true;
            pnlProfileSummary.Controls.Add(col2);
                        
            top = col2.Bottom;
            if (col1.Bottom > top)
                top = col1.Bottom;            
        }

        /// <summary>
        /// Ctrl+Shift+P shows the selected profile's ProfileInfo (built with ToProfileInfo(true))
        /// as JSON in a text viewer. Ctrl+Shift+C opens the conversion tool, for administrators
        /// only. Other keys are ignored here.
        /// </summary>
        private void grid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == (Keys.Shift | Keys.Control))
            {
                if (e.KeyCode == Keys.P)
                {
                    Profile2 selectedProfile = GetSelectedProfile();
                    if (selectedProfile != null)
                    {
                        string xml = JsonSerializer2.ToString<ProfileInfo>(selectedProfile.ToProfileInfo(true));
                        TextViewerDialog.ShowDialog(this, xml, 2.0f);
                    }
                }
                else if (ClientContext.Current.UserInfo.IsAdmin)
                {
                    if (e.KeyCode == Keys.C)
                        ProfileConversionDialog.ShowToolDialog(this);
                }
            }
        }      
        
        #endregion

        /// <summary>
        /// Returns a help topic per page type, or null for an unknown type.
        /// </summary>
        string IHelpTopicProvider.GetHelpTopicId()
        {
            switch (type)
            {
                case ProfileManagerType.Archive:
                    return "arch_profiles";

                case ProfileManagerType.Export:
                    return "accs_export";

                default:
                    return null;
            }            
        }
 
        /// <summary>
        /// When a worker finishes, status is polled at once instead of waiting for the next timer
        /// tick.
        /// </summary>
        public void Notify(PageNotificationType notificationType, object argument)
        {
            if (notificationType == PageNotificationType.WorkerCompleted)
                DoProfileStatusListUpdateTimerTick();
        }

        #region Buttons

        private void btnCopyToClipboard_Click(object sender, EventArgs e)
        {
            grid.InteractiveCopyToClipboard(this);
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            DoRefresh();
        }

        private void lnkTrademarks_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MessageReporter.Information(this, TrademarkText.BuildTrademarks());
        }

        /// <summary>
        /// Builds defaults from the first selected server-side profile: its pause (300 if unset)
        /// and its maintenance windows. With no such profile the defaults are 300 and no windows.
        /// If the dialog is not cancelled, the result replaces the execution settings of each
        /// selected server-run profile, read fresh from the server so its Properties are kept. The
        /// grid reloads once.
        /// </summary>
        private void miProfileSsxAutomatic_Click(object sender, EventArgs e)
        {
            Profile2[] selectedProfileList = GetSelectedProfiles();

            Profile2 profileThatDefinesDefaultExecutionMode = Array.Find(selectedProfileList, delegate(Profile2 m) { return m.ServerSideExecution != null; });
            ServerSideExecution2 ssxNew;
            if (profileThatDefinesDefaultExecutionMode != null)
            {
                // Use the pause of the first server-side profile, if such a profile is selected.
                ssxNew = new ServerSideExecution2(true, profileThatDefinesDefaultExecutionMode.ServerSideExecution.AutomaticPauseBetweenExecutions ?? 300, profileThatDefinesDefaultExecutionMode.ServerSideExecution.AutomaticMaintenanceWindows);
            }
            else
            {
                ssxNew = new ServerSideExecution2(true, 300, null);
            }

            ServerSideExecution2 ssxModified = AutomaticServerSideExecutionDialog.ShowDialog(this, ssxNew);

            if (ssxModified != null)
            {
                foreach (Profile2 profile in selectedProfileList)
                {
                    if (!profile.RunOnServerSide)
                        continue;

                    ProfileInfo info = ClientContext.Current.Intf.ProfileGetInfo(profile.ProfileID.Value);
                    ClientContext.Current.Intf.ProfileUpdate(info.ProfileID.Value, info.Properties, ssxModified.Serialize());
                }
                DoRefresh();
            }
        }

        /// <summary>
        /// Sets each selected server-run profile to manual with no dialog. The stored pause and
        /// maintenance windows are kept, so switching back to automatic offers them again. Profiles
        /// not run on the server are skipped, and the grid reloads once at the end.
        /// </summary>
        private void miProfileSsxManual_Click(object sender, EventArgs e)
        {
            Profile2[] selectedProfileList = GetSelectedProfiles();

            foreach (Profile2 profile in selectedProfileList)
            {
                if (!profile.RunOnServerSide)
                    continue;

                ProfileInfo info = ClientContext.Current.Intf.ProfileGetInfo(profile.ProfileID.Value);
                               
                ServerSideExecution2 ssxNew;
                // The test uses the grid's copy of the profile, but the settings kept are
                // deserialized from the server's current info.
                if (profile.ServerSideExecution != null)
                    ssxNew = ServerSideExecution2.Deserialize(info.ServerSideExecution);
                else
                    ssxNew = ServerSideExecution2.CreateManual();

                ServerSideExecution2 ssxNew2 = new ServerSideExecution2(false, ssxNew.AutomaticPauseBetweenExecutions, ssxNew.AutomaticMaintenanceWindows);

                ClientContext.Current.Intf.ProfileUpdate(info.ProfileID.Value, info.Properties, ssxNew2.Serialize());
            }
            DoRefresh();
        }

        private void btnProfileRun_Click(object sender, EventArgs e)
        {
            Profile2[] info = GetSelectedProfiles();
            if (info.Length > 0)
                DoProfileRun(info);
        }

        /// <summary>
        /// Opens the worker results page in a dialog, filtered to the profile shown in the pane; it
        /// does nothing unless exactly one profile is shown.
        /// </summary>
        private void btnProfileAllResults_Click(object sender, EventArgs e)
        {
            if (this._rightPaneProfileID >= 0)
            {
                PageHostDialog.ShowDialog(
                    this,
                    this.Host,
                    typeof(PageWorkerResults),
                    RalviRio.Client.MasterTree.SR.NodeTasks,
                    new Size(DpiScaler.Apply(870), DpiScaler.Apply(650)),
                    new object[] { PageWorkerResults.ResultType.Profiles, this._rightPaneProfileID });
            }
        }

        private void progressIndicatorTimer_Tick(object sender, EventArgs e)
        {
            if (this.grid.StateImageList != null)
            {
                // Cycles through the frames with wraparound: with 8 frames, index 7 becomes 0.
                // Every item is then redrawn, so running rows show the new frame.
                this._currentProgressIndicatorImageIndex = (this._currentProgressIndicatorImageIndex + 1) % this.grid.StateImageList.Images.Count;

                this.grid.UpdateListViewItems(this.UpdateListViewItemsCallback);
            }
        }

        private void btnProfileLastResultDetails_Click(object sender, EventArgs e)
        {
            if (this._rightPaneProfile != null)            
                DoProfileLastResultDetails(this._rightPaneProfile);
        }

        /// <summary>
        /// Uses the status from the last poll. A report exists only when LastWorkerResultID is set;
        /// it is downloaded inside a progress dialog and then shown. With no status or no result ID
        /// nothing happens.
        /// </summary>
        private void DoProfileLastResultDetails(Profile2 profile)
        {            
            if (profile != null)
            {
                ProfileStatus status = Array.Find(this._profileStatusList, m => m.ProfileID == profile.ProfileID.Value);
                if (status != null)
                {
                    if (status.LastWorkerResultID != null)
                    {
                        WorkerReport report = null;
                        ProgressDialog.Show(
                            this, 
                            ProgressFlags.Threadsafe,
                            (tag) => report = ClientContext.Current.Intf.WorkerResultDownloadReport(status.LastWorkerResultID.Value)
                            );
                        WorkerReportDialog.ShowDialog(this, report, null);
                    }
                }
            }

        }

        private void btnProfileLastRun_Click(object sender, EventArgs e)
        {

        }

        private void profileStatusListUpdateTimer_Tick(object sender, EventArgs e)
        {
            DoProfileStatusListUpdateTimerTick();
        }

        /// <summary>
        /// The timer is switched off first, so a slow server call never overlaps the next tick. The
        /// UI callback switches it back on, even after a failed call. The user filter and type list
        /// are read on the UI thread before the work moves to a background delegate.
        /// </summary>
        private void DoProfileStatusListUpdateTimerTick()
        {
            profileStatusListUpdateTimer.Enabled = false;

            Thread callingThread = Thread.CurrentThread;
            string userName = this.chkAllUsers.Checked ? null : ClientContext.Current.UserName;
            char[] types = (this.type == ProfileManagerType.Archive) ? new char[] { 'I', 'B' } : new char[] { 'E' };

            new Action(delegate()
                        {
                            // Copies the UI thread's culture, so anything formatted on the worker
                            // thread matches the page.
                            Thread.CurrentThread.CurrentCulture = callingThread.CurrentCulture;
                            Thread.CurrentThread.CurrentUICulture = callingThread.CurrentUICulture;

                            ProfileStatus[] tempProfileStatusList = null;
                            try
                            {
                                tempProfileStatusList = ClientContext.Current.Intf.ProfileStatusList(userName, types);
                            }
                            catch (Exception ex)
                            {
                                // A failed poll is only logged; the old status list stays in place
                                // and polling continues.
                                Logger.Exception("PageProfiles.ProfileStatusListUpdateTimer_Tick", ex);
                            }

                            // Marshals back to the UI thread. A disposed page returns without
                            // re-enabling the timer, which ends polling. Otherwise the list is
                            // post-processed like in DoRefresh, stored, and both grid and pane are
                            // updated.
                            ThreadFactory.SynchronizeInvoke(this, new ThreadFactory.UiInvokeHandler(delegate()
                                {
                                    if (this.IsDisposed)
                                        return;
                                    
                                    if (tempProfileStatusList != null)
                                    {
                                        Host.PostProcessProfileStatusList(tempProfileStatusList);
                                        this._profileStatusList = tempProfileStatusList;
                                        this.UpdateUI_Status(true);
                                    }
                                    this.profileStatusListUpdateTimer.Enabled = true;
                                }));
                        }
            ).BeginInvoke(null, null);
        }

        private void btnEmailAccountStart_Click(object sender, EventArgs e)
        {
            this.DoEmailAccountStart();
        }

        private void edtEmailAccountEmailAddress_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter starts the wizard; marking the key handled stops the text box from processing
            // it further.
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                this.DoEmailAccountStart();
            }
        }

        /// <summary>
        /// The normalized address must pass EmailValidator; the field is marked through
        /// ImageListFactory.Validate. An invalid address shows an error and keeps the text. A valid
        /// one runs the e-mail account wizard with it, clears the field whether or not a profile
        /// came back, and adds the profile, opening the editor if the wizard asks.
        /// </summary>
        private void DoEmailAccountStart()
        {
            string emailAddress = TextNormalizer.Normalize(this.edtEmailAccountEmailAddress.Text);
            bool emailValid = (emailAddress != null && EmailValidator.IsEmailAddress(emailAddress));

            ImageListFactory.Validate(emailValid, edtEmailAccountEmailAddress);
            if (!emailValid)
            {
                MessageBox.Show(this, Profiles.SR.ValidationFailed, Profiles.SR.DialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            bool run;
            Profile2 profile = new EmailAccountProfileWizard().Run(this, emailAddress, out run);

            this.edtEmailAccountEmailAddress.Text = null;
            if (profile == null)
                return;

            AddProfile(profile, run);
        }

        private void miProfileCreateShortcutOnDesktop_Click(object sender, EventArgs e)
        {
            this.DoProfileCreateShortcutOnDesktop();
        }

        /// <summary>
        /// Creates one desktop shortcut for all selected profiles' IDs, named after the first
        /// selected profile, and reports the file path created.
        /// </summary>
        private void DoProfileCreateShortcutOnDesktop()
        {
            Profile2[] selectedProfileList = this.GetSelectedProfiles();
            if (selectedProfileList.Length == 0)
                return;
            long[] profileIDs = new long[selectedProfileList.Length];
            for (int i = 0; i < selectedProfileList.Length; i++)
                profileIDs[i] = selectedProfileList[i].ProfileID.Value;
            string filePath = HomeShortcut.CreateOnDesktop(selectedProfileList[0].Name, profileIDs);
            MessageReporter.Information(this, StringResources.ProfMgrShortcutOnDesktopCreated(filePath));
        }

        #endregion
    }
}
