/*
 * Runs the client's main window: a master tree of archives, folders, search folders and tool
 * pages, the active page beside it, and a painted status bar. OpenPage maps a tree path to a
 * PageInfo, lets the current page veto, then reuses, recycles or creates a page control with this
 * form as its IPageHost. _activePage and _activePagePath record what is shown, and _recycledPages
 * keeps hidden pages by type. _contextMenuForNode records which node a context menu acts on. The
 * tree model must exist before any page opens, since well-known pages are found through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using RalviRio.Client.AdminTools;
using RalviRio.Client.MasterTree;
using RalviRio.Client.ProfileWizards;
using RalviRio.Client.Profiles;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Core;
using AdminToolsSR = RalviRio.Client.AdminTools.StringResources;
using MasterTreeSR = RalviRio.Client.MasterTree.SR;

namespace RalviRio.Client
{
    public partial class MainForm : MSForm, IHelpTopicProvider, IPageHost, IWorkerCompletionListener
    {
        /// <summary>
        /// Matches a whole query of digits, a colon and digits. DoQuickSearch opens "12:345" as
        /// message 345 of profile 12 instead of searching.
        /// </summary>
        static readonly Regex RegexMessageIdentifier = new Regex(@"^(\d+):(\d+)$");

        /// <summary>
        /// The left and right status texts are painted by pnlStatus_Paint. They change only through
        /// SetStatusBarText and SetStatusBarTextRight.
        /// </summary>
        string _statusBarText;
        string _statusBarTextRight;
        /// <summary>
        /// Starts client-side workers, tracks server-side ones by ID, and is asked in
        /// MainForm_FormClosing whether the window may close.
        /// </summary>
        readonly WorkerManagerLauncher _taskManager;

        /// <summary>
        /// Replaced on every RefreshMasterTree. It holds the tree's node data and maps a
        /// WellKnownPage to its tree path, or to null when the user has no such page.
        /// </summary>
        MasterTreeModel _masterTreeModel;

        Control _activePage;
        /// <summary>
        /// The tree path the active page was opened for. It is null for the blank page, and
        /// ResynchronizeMasterTreeSelectionOrClosePage uses it to find the node again after a
        /// reload.
        /// </summary>
        string[] _activePagePath;
        /// <summary>
        /// Holds at most one hidden page per type. A page is taken out when CreateOrReusePage
        /// reuses it, and any left over are disposed in MainForm_FormClosed.
        /// </summary>
        readonly Dictionary<Type, Control> _recycledPages = new Dictionary<Type, Control>();

        /// <summary>
        /// Shared with pages through IPageHost.InternetCache. It is emptied and dropped when the
        /// window closes.
        /// </summary>
        InternetCache2 _internetCache;
        MessageActions _messageOperations;

        /// <summary>
        /// The last search run, by quick search or by the search page. The search page shows it
        /// when opened without arguments.
        /// </summary>
        private MessageSearchCriteria _searchResultFolderCriteria;

        /// <summary>
        /// The node the open context menu acts on, set by right-click or the Apps key. The menu
        /// handlers read it rather than the current selection.
        /// </summary>
        TreeNode _contextMenuForNode;
        /// <summary>
        /// True when a right-click opened the menu and may have changed the selection.
        /// ctxArchiveFolder_Closed then restores the active page's node if no item was chosen.
        /// </summary>
        bool _contextMenuViaMouse;

        /// <summary>
        /// ProfileWizardManager is initialized the first time export wizards are enumerated, and
        /// only once.
        /// </summary>
        bool _profileWizardManagerInitialized = false;
        bool _isFirstMasterTreeLoad = true;
        /// <summary>
        /// The selection before a drag hovered over the tree. DragOver changes the selection while
        /// hovering, and InternalEndDragDropOperation puts it back. It is null when no drag is in
        /// progress.
        /// </summary>
        TreeNode _oldSelectionBeforeDragOp;

        public MainForm()
        {
            InitializeComponent();
            // Localization runs right after the designer code has created the controls it
            // translates.
            this.localizer.Execute(this.GetType().Assembly);

            // In a UI self-test, everything after localization is skipped: connection info,
            // licence, tree, window position and start page.
            if (UiSelfTest.__UISelfTestContext)
            {
                return;
            }

            // Records which managed thread is the UI thread.
            ThreadFactory.UIThreadId = Thread.CurrentThread.ManagedThreadId;

            // Control.DoubleBuffered is protected, so reflection sets it on the status panel,
            // whose text is repainted on every status change.
            this.pnlStatus.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this.pnlStatus, true, null);

            if (ClientContext.Current is ServerConnection)
            {
                string host = ClientContext.Current.Host;
                // Loopback host names would say nothing useful, so the local machine name is shown
                // instead.
                if (host == "localhost" || host == "127.0.0.1" || host == "[::1]")
                {
                    host = Environment.MachineName;
                }

                string name = host.ToUpperInvariant();
                // On a cloud instance, the status shows "HOST/instance", with the host
                // upper-cased.
                if (ClientContext.Current.ServerEnvironmentInfo.CloudInstanceID != null)
                {
                    name = name + "/" + ClientContext.Current.ServerEnvironmentInfo.CloudInstanceID;
                }

                this.SetStatusBarTextRight(StringResources.MainConnectedTo(name, ClientContext.Current.UserName));
            }
            else
            {
                this.SetStatusBarTextRight(Environment.MachineName.ToUpperInvariant());
            }

            this.Text = ProductInfo.GetFullAppName(true);
            this.headingMain.Text = ProductInfo.GetFullAppName(true);

            // Any ProductType not listed here throws, so a new product type stops the window from
            // opening until it is handled.
            switch (ClientContext.Current.ProductType)
            {
                case ProductType.Server:
                case ProductType.Unknown:
                case ProductType.WebClient:
                    {
                        var license = ClientContext.Current.ValidLicense;
                        if (license != null)
                        {
                            // A limited trial sets the licence ID "Trial" and adds no customer
                            // name to the title.
                            if (license.EffectiveIsLimitedTrial)
                            {
                                ProductInfo.LicenseID = "Trial";
                            }
                            else
                            {
                                Text = Text + " - " + license.CustomerName;
                                ProductInfo.LicenseID = license.LicenseID;
                            }
                        }
                        break;
                    }
                case ProductType.ServiceProviderEdition:
                    {
                        break;
                    }
                case ProductType.Home:
                    {
                        var license = ClientContext.Current.ValidLicense;
                        if (license != null)
                        {
                            ProductInfo.LicenseID = license.LicenseID;
                        }
                        break;
                    }
                default:
                    {
                        throw new InvalidOperationException("Unknown ProductType.");
                    }
            }

            // The cache is created before MessageActions, which receives it. The task manager is
            // set up before any page can start a worker.
            _internetCache = new InternetCache2();
            _messageOperations = new MessageActions(this, _internetCache);
            _taskManager = new WorkerManagerLauncher(this);

            // Cloud archive admins get no quick search. Other admins, except on Home, get a cue
            // naming their own archive, matching DoQuickSearch's folder choice for admins.
            if (ClientContext.Current.UserInfo.IsCloudArchiveAdmin)
            {
                this.quickSearchPanel.Visible = false;
            }
            else if (ClientContext.Current.UserInfo.IsAdmin && ClientContext.Current.ProductType != ProductType.Home)
            {
                this.quickSearchTextBox.CueBanner = StringResources.QuickSearchArchiveOf(ClientContext.Current.UserName);
            }
            else
            {
                this.quickSearchTextBox.CueBanner = StringResources.QuickSearchArchive;
            }

            this.masterTreeView.ImageList = MasterTreeImages.CreateMasterTreeImageList();
            // Must come before OpenPage below, since OpenPage looks up well-known pages in the
            // model this builds.
            this.RefreshMasterTree();

            this.LoadWindowPosition();
            // Sets the tree's style after the saved window position has been applied.
            this.masterTreeView.SetMasterTreeStyle();

            // If the start page is not in this user's tree, OpenPage returns false and the page
            // area stays empty.
            this.OpenPage(WellKnownPage.StartPage);

            btnDebugMenu.Visible = false;
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            if (UiSelfTest.__UISelfTestContext)
            {
                return;
            }

            // Only admins of the server product get the licence prompt. It runs on first show, so
            // it appears over the visible window.
            if (ProductInfo.ProductType == ProductType.Server && ClientContext.Current.UserInfo.IsAdmin)
            {
                this.PerformAdminClientStartupTasks();
            }

            if (ClientContext.Current.UserInfo.IsCloudArchiveAdmin)
            {
                // Cloud archive admins start with the admin tools subtree fully expanded and
                // everything else collapsed.
                this.ExpandAll(WellKnownPage.AdminToolsRootFolder);
            }

            if (ProductInfo.ProductType.In(ProductType.Server, ProductType.ServiceProviderEdition))
            {
                // Brings the window to the front for the server products.
                this.Activate();
            }
        }

        private void RefreshMasterTree()
        {
            // A fresh model is built and the tree reloaded each time. Callers that changed folders
            // then call ResynchronizeMasterTreeSelectionOrClosePage so that the selection matches
            // the active page again.
            _masterTreeModel = new MasterTreeModel();
            this.masterTreeView.Load(_masterTreeModel.NodeInfos);

            // Only the first load expands My Archive. Later reloads leave the expansion to the
            // tree.
            if (!_isFirstMasterTreeLoad)
            {
                return;
            }
            _isFirstMasterTreeLoad = false;

            string[] wellKnownPagePath = _masterTreeModel.GetWellKnownPagePath(WellKnownPage.MyArchiveRootFolder);
            if (wellKnownPagePath == null)
            {
                return;
            }

            TreeNode treeNode = this.masterTreeView.FindNodeByPath(wellKnownPagePath);
            if (treeNode == null)
            {
                return;
            }
            treeNode.Expand();
        }

        private void DisposeOrRecyclePage(Control page)
        {
            // Decides by the Options of the active page. OpenPage passes the active page itself,
            // and CreateOrReusePage's failure path runs after OpenPage has cleared _activePage, so
            // a page whose set-up failed is disposed.
            var p1 = _activePage as IPage2;
            if (p1 != null && (p1.Options & PageOptions.Recyclable) == PageOptions.Recyclable)
            {
                // A recycled page stays in moduleContainer, just hidden, so reusing it needs no
                // re-adding. Storing it under its type makes it the one page kept for that type.
                page.Visible = false;
                _recycledPages[page.GetType()] = page;
            }
            else
            {
                page.Dispose();
            }
        }

        public bool IsPageAvailable(WellKnownPage page)
        {
            // False when this user's tree has no node for the page, for example admin tools for a
            // non-admin user.
            return _masterTreeModel.GetWellKnownPagePath(page) != null;
        }

        /// <summary>
        /// Collapses the whole tree and then expands every node under the page's node. Returns
        /// false, changing nothing, when the page or its node is not found.
        /// </summary>
        public bool ExpandAll(WellKnownPage page)
        {
            string[] wellKnownPagePath = _masterTreeModel.GetWellKnownPagePath(page);
            if (wellKnownPagePath == null)
            {
                return false;
            }

            TreeNode node = this.masterTreeView.FindNodeByPath(wellKnownPagePath);
            if (node == null)
            {
                return false;
            }

            try
            {
                // Tree redraw is suspended while collapsing and expanding, and the finally block
                // always resumes it.
                this.masterTreeView.BeginUpdate();

                this.masterTreeView.CollapseAll();
                node.ExpandAll();
            }
            finally
            {
                this.masterTreeView.EndUpdate();
            }
            return true;
        }

        public bool OpenPage(WellKnownPage page)
        {
            return this.OpenPage(page, null);
        }

        /// <summary>
        /// overrideArgs replace the page arguments the node would give, while the page type still
        /// comes from the node. The search result page gets its criteria this way.
        /// </summary>
        public bool OpenPage(WellKnownPage page, object[] overrideArgs)
        {
            string[] wellKnownPagePath = _masterTreeModel.GetWellKnownPagePath(page);
            if (wellKnownPagePath == null)
            {
                return false;
            }
            return this.OpenPage(wellKnownPagePath, overrideArgs);
        }

        public bool OpenPage(string[] path)
        {
            return this.OpenPage(path, null);
        }

        private bool OpenPage(string[] path, object[] overrideArgs)
        {
            // The current page may veto the change. An exception thrown by CloseQuery is only
            // logged, and the change goes ahead.
            if (_activePage != null)
            {
                var page2 = _activePage as IPage2;
                if (page2 != null)
                {
                    try
                    {
                        if (!page2.CloseQuery())
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex);
                    }
                }
            }

            TreeNode selectNode = null;
            // A null path means "no page": the tree is deselected, the heading cleared and a blank
            // page shown.
            if (path != null)
            {
                selectNode = masterTreeView.FindNodeByPath(path);
                if (selectNode == null)
                {
                    // A path no longer in the tree returns false and leaves the current page
                    // shown, although that page has already agreed to close.
                    return false;
                }
            }

            ITreeNodeInfo nodeInfo = null;
            if (selectNode != null)
            {
                nodeInfo = selectNode.Tag as ITreeNodeInfo;
            }

            // A node whose Tag is not an ITreeNodeInfo cannot be opened.
            if (path != null && nodeInfo == null)
            {
                return false;
            }

            PageInfo pageInfo = null;
            if (nodeInfo != null)
            {
                // ProvidePageInfo returns null for nodes that have no page. Such a node is still
                // selected, but a blank page is shown and OpenPage returns false.
                pageInfo = ProvidePageInfo(nodeInfo);
            }
            if (pageInfo != null && overrideArgs != null)
            {
                // The page type is kept and only the arguments are replaced.
                pageInfo = new PageInfo(pageInfo.Type, overrideArgs);
            }

            if (selectNode != null)
            {
                // EnsureVisible expands the node's parents and scrolls it into view. Both steps
                // are skipped when the node is already selected.
                if (masterTreeView.SelectedNode != selectNode)
                {
                    selectNode.EnsureVisible();
                    masterTreeView.SelectedNode = selectNode;
                }
            }
            else
            {
                masterTreeView.SelectedNode = null;
            }

            if (selectNode != null)
            {
                headingMain.Text = selectNode.Text;
            }
            else
            {
                headingMain.Text = null;
            }

            _activePagePath = path;
            // A status text left by the previous page is cleared before the next one is shown.
            this.SetStatusBarText(null);

            // Reopening a recyclable page of the same type re-initializes it in place, without
            // disposal, and keeps its Host. If Initialize throws, the error is shown, false is
            // returned and the page stays as it was.
            if (_activePage != null && pageInfo != null &&
                _activePage.GetType() == pageInfo.Type &&
                _activePage is IPage2 &&
                ((((IPage2)_activePage).Options & PageOptions.Recyclable) == PageOptions.Recyclable))
            {
                try
                {
                    ((IPage2)_activePage).Initialize(pageInfo.Args);
                    ((IPage2)_activePage).InitializedAndShown();
                    return true;
                }
                catch (Exception ex)
                {
                    MessageDisplay.Exception(this, ex);
                    return false;
                }
            }

            // The old page is recycled or disposed before the new one is created. _activePage is
            // null during creation, which DisposeOrRecyclePage relies on.
            if (_activePage != null)
            {
                this.DisposeOrRecyclePage(_activePage);
                _activePage = null;
            }

            Control newPage = null;
            if (pageInfo != null)
            {
                try
                {
                    // Creation or Initialize failures are shown to the user, and the code falls
                    // through to the blank page.
                    newPage = CreateOrReusePage(pageInfo.Type, pageInfo.Args);
                }
                catch (Exception ex)
                {
                    MessageDisplay.Exception(this, ex);
                }
            }
            // The result is true for a requested blank page (null path) or a page that was
            // created. It is false when a path was given but no page came from it, even though a
            // blank page is then shown.
            bool retVal = path == null || newPage != null;

            if (newPage == null)
            {
                // The blank page is added to moduleContainer and docked the same way
                // CreateOrReusePage adds new pages.
                newPage = new PageBlank();
                newPage.Visible = false;
                newPage.Location = Point.Empty;
                newPage.Bounds = moduleContainer.ClientRectangle;
                moduleContainer.Controls.Add(newPage);
                newPage.Dock = DockStyle.Fill;
            }

            _activePage = newPage;
            _activePagePath = path;

            // Pages with the NoBorder option get a borderless container. The border is set again
            // on every page change.
            if (_activePage is IPage2 && (((IPage2)_activePage).Options & PageOptions.NoBorder) == PageOptions.NoBorder)
            {
                moduleContainer.BorderStyle = BorderStyle.None;
            }
            else
            {
                moduleContainer.BorderStyle = BorderStyle.FixedSingle;
            }

            // Made visible only after Initialize has run. InitializedAndShown is called after it
            // is visible.
            _activePage.Visible = true;

            if (_activePage is IPage2)
            {
                ((IPage2)_activePage).InitializedAndShown();
            }

            return retVal;
        }

        public void ResynchronizeMasterTreeSelectionOrClosePage()
        {
            // With no active path (blank page), there is nothing to resynchronize.
            if (_activePagePath != null)
            {
                TreeNode node = this.masterTreeView.FindNodeByPath(_activePagePath);
                if (node != null)
                {
                    if (this.masterTreeView.SelectedNode != node)
                    {
                        node.EnsureVisible();
                        this.masterTreeView.SelectedNode = node;
                    }
                }
                else
                {
                    // The page's node has vanished (for example a deleted or moved folder), so a
                    // blank page replaces the page.
                    this.OpenPage(null);
                }
            }
        }

        public MessageSearchCriteria SearchResultFolderCriteria
        {
            get { return _searchResultFolderCriteria; }
            set { _searchResultFolderCriteria = value; }
        }

        private PageInfo ProvidePageInfo(ITreeNodeInfo nodeInfo)
        {
            if (nodeInfo == null)
            {
                throw new ArgumentNullException("nodeInfo");
            }

            object underlyingObject = nodeInfo.UnderlyingObject;

            // A node's UnderlyingObject chooses the page. A PageInfo is used as is, a Type is a
            // page without arguments, and a folder or search folder opens PageFolderView with that
            // object as its only argument.
            if (underlyingObject is PageInfo)
            {
                return (PageInfo)underlyingObject;
            }

            if (underlyingObject is Type)
            {
                return new PageInfo((Type)underlyingObject);
            }

            if (underlyingObject is FolderTreeNode)
            {
                return new PageInfo(typeof(PageFolderView), new object[] { (FolderTreeNode)underlyingObject });
            }

            if (underlyingObject is SearchFolderKey)
            {
                return new PageInfo(typeof(PageFolderView), new object[] { (SearchFolderKey)underlyingObject });
            }

            // Any other object means the node has no page.
            return null;
        }

        private Control CreateOrReusePage(Type pageType, object[] args)
        {
            Control page;
            bool reused = false;

            // Removed from the pool before use, so the same instance is neither handed out twice
            // nor disposed at close while it is shown.
            if (_recycledPages.TryGetValue(pageType, out page))
            {
                _recycledPages.Remove(pageType);
                reused = true;
            }
            else
            {
                page = (Control)Activator.CreateInstance(pageType);
                reused = false;
            }

            try
            {
                // Host is set before Initialize, so a page can already use the host while it
                // initializes.
                if (page is IPage)
                {
                    ((IPage)page).Host = this;
                }

                // IPage2 pages get the arguments. Plain IPage pages get Initialize() and never see
                // them.
                if (page is IPage2)
                {
                    ((IPage2)page).Initialize(args);
                }
                else if (page is IPage)
                {
                    ((IPage)page).Initialize();
                }

                // A reused page is still in moduleContainer from before, so only new pages are
                // sized, added and docked.
                if (!reused)
                {
                    page.Visible = false;
                    page.Location = Point.Empty;
                    page.Bounds = this.moduleContainer.ClientRectangle;
                    this.moduleContainer.Controls.Add(page);
                    page.Dock = DockStyle.Fill;
                }

                return page;
            }
            catch
            {
                // Cleans up the page and rethrows. OpenPage catches the exception, shows it, and
                // opens the blank page instead.
                DisposeOrRecyclePage(page);
                throw;
            }
        }

        public void SetStatusBarText(string text)
        {
            // Repaints only when the text actually changes. Null and empty both paint nothing.
            if (_statusBarText != text)
            {
                _statusBarText = text;
                pnlStatus.Invalidate();
            }
        }

        public void SetStatusBarTextRight(string text)
        {
            if (_statusBarTextRight != text)
            {
                _statusBarTextRight = text;
                pnlStatus.Invalidate();
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Puts focus on an off-screen 5×5 button, so no page control holds focus while the
            // pages are disposed.
            Button button = new Button();
            button.SetBounds(-10, -10, 5, 5, BoundsSpecified.All);
            this.Controls.Add(button);
            ImageListFactory.Focus(button);

            try
            {
                // Loops over a copy of the keys, because removing entries while enumerating the
                // dictionary itself would throw.
                foreach (Type type in new List<Type>(_recycledPages.Keys))
                {
                    Control page = _recycledPages[type];
                    _recycledPages.Remove(type);
                    DisposeHelper.SafeDispose(page);
                }

                if (_internetCache != null)
                {
                    // Empties the shared cache and drops the reference, so nothing reaches it
                    // through IPageHost afterwards.
                    _internetCache.DeleteAll();
                    _internetCache = null;
                }

                if (ClientContext.Current != null)
                {
                    try
                    {
                        // The logout is attempted once and any failure is swallowed, so it cannot
                        // block closing.
                        ClientContext.Current.Intf.SessionLogout();
                    }
                    catch
                    {
                        // Ignore any problems during logout.
                    }
                }
            }
            catch
            {
                // Ignore any problems during shutdown.
            }

            // Outside the try block, so the window position is saved even when cleanup failed.
            this.SaveWindowPosition();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Another handler or the system may already have cancelled. Then neither the page nor
            // the task manager is asked.
            if (!e.Cancel)
            {
                var page2 = _activePage as IPage2;
                if (page2 != null)
                {
                    try
                    {
                        if (!page2.CloseQuery())
                        {
                            e.Cancel = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex);
                    }
                }
            }

            // The task manager is asked only after the page has agreed, and either one can keep
            // the window open.
            if (!e.Cancel && !_taskManager.MainFormCloseQuery())
            {
                e.Cancel = true;
            }
        }

        public void GoHelp()
        {
            HelpService.ProcessHelpRequest(this);
        }

        public void RunTemporaryExportProfile(ExportProfile profile)
        {
            // The profile is marked temporary before the editor opens. Cancelling the editor
            // returns null and runs nothing.
            profile.__IsTemporary = true;

            var profileInfo = ProfileEditorDialog.ShowDialog(this, this, profile);
            if (profileInfo == null)
            {
                return;
            }

            ProfileWorker worker = profileInfo.CreateWorker();

            // Temporary profiles run without a profile ID.
            this.RunWorker(worker, null);
        }

        public void RunWorker(ProfileWorker worker, long? profileID)
        {
            _taskManager.StartTask(worker, profileID);
        }

        public void RegisterRunningServerWorker(MSBinaryString serverWorkerID, long? profileID)
        {
            _taskManager.RegisterRunningServerWorker(serverWorkerID, profileID);
        }

        void IPageHost.PostProcessProfileStatusList(ProfileStatus[] profileStatusList)
        {
            _taskManager.PostProcessProfileStatusList(profileStatusList);
        }

        private void keepAliveTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Any keep-alive failure is ignored, and the timer tries again on its next tick.
                ClientContext.Current.Intf.SessionKeepAlive();
            }
            catch
            {
                // ignore
            }
        }

        private void helpButton_Click(object sender, System.EventArgs e)
        {
            HelpService.ProcessHelpRequest(this);
        }

        string IHelpTopicProvider.GetHelpTopicId()
        {
            if (this._activePage != null)
            {
                return HelpService.GetControlHelpTopicId(_activePage);
            }
            return null;
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // F6 moves focus to the quick search box from anywhere in the window.
            if (e.KeyCode == Keys.F6)
            {
                ImageListFactory.Focus(quickSearchTextBox);
            }

            // Ctrl+Shift+U opens a separate mailbox window, only in the Home product.
            if (ProductInfo.ProductType == ProductType.Home && e.Modifiers == (Keys.Control | Keys.Shift) && e.KeyCode == Keys.U)
            {
                new RalviRio.Common.DebugUI.MailboxUI().Show();
            }
        }

        public void Restart(string fileName, string arguments)
        {
            // Arguments need a file name, but both may be null. Program reads the restart fields
            // after the window has closed.
            if (fileName == null && arguments != null)
            {
                throw new ArgumentNullException("fileName");
            }

            Program.RestartFileName = fileName;
            Program.RestartArguments = arguments;
            Program.Restart = true;

            this.Close();
        }

        private void headingArchive_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the tree heading collapses the tree panel and shows the strip that
            // restores it.
            this.splitContainer.Panel1Collapsed = true;
            this.collapsedMailExplorer.Visible = true;
        }

        private void collapsedMailExplorer_Click(object sender, EventArgs e)
        {
            this.collapsedMailExplorer.Visible = false;
            this.splitContainer.Panel1Collapsed = false;
        }

        private void LoadWindowPosition()
        {
            // The saved splitter position is clamped to between 32 pixels and 32 pixels short of
            // the client width. With a width of 800, a saved 900 becomes 768 and a saved 10
            // becomes 32.
            WindowPositionHelper.SetWindowPos(this, SettingsStore.Instance.Get(SettingsStore.MainWindowPositionName));
            int vertSplitter = SettingsStore.Instance.Get(SettingsStore.MainWindowVertSplitterName, this.splitContainer.SplitterDistance);
            vertSplitter = Math.Max(32, vertSplitter);
            vertSplitter = Math.Min(this.ClientSize.Width - 32, vertSplitter);
            this.splitContainer.SplitterDistance = vertSplitter;
        }

        private void SaveWindowPosition()
        {
            SettingsStore.Instance.Set(SettingsStore.MainWindowPositionName, WindowPositionHelper.GetWindowPos(this));
            SettingsStore.Instance.Set(SettingsStore.MainWindowVertSplitterName, this.splitContainer.SplitterDistance);
        }

        private void PerformAdminClientStartupTasks()
        {
            // The prompt appears only when there is no valid licence.
            if (ClientContext.Current.ValidLicense == null)
            {
                bool dummy;
                while (true)
                {
                    // Cancel returns null and ends the loop without a licence.
                    var license = InstallLicenseDialog.ShowDialog_(this);
                    if (license == null)
                    {
                        break;
                    }
                    try
                    {
                        // A ServerException is shown and the prompt comes back. Other exceptions
                        // leave this method.
                        ClientContext.Current.Intf.LicenseSetInfo(license, out dummy);
                    }
                    catch (ServerException ex)
                    {
                        // a text the server refuses (not a licence): shown, and the prompt comes again
                        MessageDisplay.Exception(this, ex);
                        continue;
                    }
                    // The licence cache is invalidated and the start page reopened after every
                    // accepted text, so both show the new licence state.
                    ClientContext.Current.InvalidateLicenseCache();
                    this.OpenPage(WellKnownPage.StartPage);

                    // When the out flag is true, the loop shows the prompt again.
                    if (dummy == false)
                    {
                        // License installed OK
                        break;
                    }
                }
            }
        }

        private void pnlStatus_Paint(object sender, PaintEventArgs e)
        {
            var graphics = e.Graphics;
            var rectangle = pnlStatus.ClientRectangle;
            // The drawing area is narrowed by 16 scaled pixels on the right, down to no less than
            // zero.
            rectangle.Width = Math.Max(0, rectangle.Width - DpiScaler.Apply(16));

            if (!String.IsNullOrEmpty(_statusBarText))
            {
                // Both texts are drawn bottom-aligned in the same rectangle: the left text from
                // the left edge, and the right text aligned right.
                TextRenderer.DrawText(graphics, _statusBarText, pnlStatus.Font, rectangle, pnlStatus.ForeColor, Color.Transparent, TextFormatFlags.Bottom | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
            }
            if (!String.IsNullOrEmpty(_statusBarTextRight))
            {
                TextRenderer.DrawText(graphics, _statusBarTextRight, pnlStatus.Font, rectangle, pnlStatus.ForeColor, Color.Transparent, TextFormatFlags.Bottom | TextFormatFlags.NoPrefix | TextFormatFlags.Right | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
            }
        }

        private void masterTreeView_NodeActivate(object sender, MSTreeView.TreeNodeActivateEventArgs e)
        {
            // Activating a node opens the page at that node's path, with its own arguments.
            this.OpenPage(MSTreeView.GetNodePath(e.Node));
        }

        void IPageHost.RefreshFolders()
        {
            this.RefreshMasterTree();
        }

        void IPageHost.SelectFolder(string folderPath)
        {
            // Server folder paths start with an archive name. Tree paths start with My Archive for
            // the user's own archive; any other archive sits under Other Archives. For a user
            // "user1", "user2/Inbox" becomes Other Archives, the "archive of" text for user2, and
            // then Inbox.
            string[] pathParts = FolderPathHelper.ToPath(folderPath);

            if (pathParts[0].Equals(ClientContext.Current.UserName, StringComparison.InvariantCultureIgnoreCase))
            {
                pathParts[0] = MasterTreeSR.NodeMyArchive;
            }
            else
            {
                string[] newPathParts = new string[pathParts.Length + 1];
                newPathParts[0] = MasterTreeSR.NodeOtherArchives;
                Array.Copy(pathParts, 0, newPathParts, 1, pathParts.Length);
                newPathParts[1] = MasterTreeSR.NodeArchiveOf(newPathParts[1]);
                pathParts = newPathParts;
            }

            TreeNode node = masterTreeView.FindNodeByPath(pathParts);
            if (node == null)
            {
                // Throws when the folder is not in the tree.
                throw new Exception(StringResources.FolderNotFound);
            }

            // An already selected folder is not reopened.
            if (masterTreeView.SelectedNode == node)
            {
                return;
            }

            this.OpenPage(MSTreeView.GetNodePath(node));
        }

        void IWorkerCompletionListener.NotifyWorkerCompleted()
        {
            try
            {
                // A finished worker may have changed folders, so the tree is reloaded and the
                // active page notified. Errors are only logged.
                this.RefreshMasterTree();
                if (_activePage is IPageNotify)
                {
                    ((IPageNotify)_activePage).Notify(PageNotificationType.WorkerCompleted, null);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("MainForm.IWorkerManagerHost.NotifyWorkerCompleted", ex);
            }
        }

        private void quickSearchButton_Click(object sender, EventArgs e)
        {
            this.DoQuickSearch(this.quickSearchTextBox.TextNormalized);
        }

        private void quickSearchTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter runs the search. Handled stops the key from reaching the text box.
            if (e.KeyChar == '\r')
            {
                e.Handled = true;

                this.DoQuickSearch(this.quickSearchTextBox.TextNormalized);
            }
        }

        private void DoQuickSearch(string query)
        {
            // A null query does nothing.
            if (query != null)
            {
                if (RegexMessageIdentifier.IsMatch(query))
                {
                    Match match = RegexMessageIdentifier.Match(query);
                    int profileID;
                    long messageID;
                    // A digits-colon-digits query opens the message directly. If either number
                    // overflows, as in "99999999999:1", it is searched for as text instead.
                    if (Int32.TryParse(match.Groups[1].Value, out profileID) && Int64.TryParse(match.Groups[2].Value, out messageID))
                    {
                        MessageInspectorDialog.ShowDialog(this, this, profileID, messageID);
                        return;
                    }
                }

                MessageSearchCriteria quickSearchCriteria = new MessageSearchCriteria();

                quickSearchCriteria.Query = query;
                quickSearchCriteria.QueryAttachmentContents = true;
                quickSearchCriteria.QueryAttachments = true;
                quickSearchCriteria.QueryFromToCcBcc = true;
                quickSearchCriteria.QueryMessageBody = true;
                quickSearchCriteria.QuerySubject = true;
                // Admins search only their own archive, with subfolders. For other users no folder
                // is set.
                quickSearchCriteria.Folder = ClientContext.Current.UserInfo.IsAdmin ? ClientContext.Current.UserName : null;
                quickSearchCriteria.FolderRecurse = true;

                // Stored so that the search page shows this quick search the next time it opens.
                this.SearchResultFolderCriteria = quickSearchCriteria;

                this.OpenPage(WellKnownPage.SearchResult, new object[] { quickSearchCriteria });
            }
        }

        private void headingMain_Click(object sender, EventArgs e)
        {
            OpenPage(WellKnownPage.StartPage);
        }

        /// <summary>
        /// Returns the UnderlyingObject of the node's ITreeNodeInfo tag.
        /// Returns null if node is null or its Tag is not an ITreeNodeInfo.
        /// </summary>
        private static object GetNodeUnderlyingObject(TreeNode node)
        {
            if (node == null)
            {
                // node is null here, so this returns null.
                return node;
            }

            var nodeInfo = node.Tag as ITreeNodeInfo;
            if (nodeInfo == null)
            {
                return null;
            }
            return nodeInfo.UnderlyingObject;
        }

        private void masterTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            var node = masterTreeView.SelectedNode;
            object ubj = GetNodeUnderlyingObject(node);
            if (e.KeyCode == Keys.F2)
            {
                if (ubj is FolderTreeNode)
                {
                    this.DoMoveFolder(node, true);
                }
                else if (ubj is SearchFolderKey && ((SearchFolderKey)ubj).Name != null)
                {
                    DoSearchFolderRename(node);
                }
                // The key is marked handled even when the selected node is neither a folder nor a
                // named search folder.
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.F5)
            {
                this.RefreshMasterTree();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Delete)
            {
                if (ubj is FolderTreeNode)
                {
                    this.DoDeleteFolder(node);
                }
                else if (ubj is SearchFolderKey && ((SearchFolderKey)ubj).Name != null)
                {
                    DoSearchFolderDelete(node);
                }
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Apps)
            {
                if (node != null)
                {
                    // The Apps key shows the menu below the node. Because the menu was not opened
                    // by a right-click, closing it changes no selection.
                    var ctx = GetNodeContextMenu(node);
                    if (ctx != null)
                    {
                        _contextMenuForNode = node;
                        _contextMenuViaMouse = false;
                        var ndBounds = node.Bounds;
                        var ndPoint = masterTreeView.PointToScreen(new Point(ndBounds.Left, ndBounds.Bottom));
                        ctx.Show(ndPoint);
                    }
                }
                e.Handled = true;
            }
        }

        private void miArchiveFolderRefresh_Click(object sender, EventArgs e)
        {
            this.RefreshMasterTree();
        }

        private void miArchiveFolderCreate_Click(object sender, EventArgs e)
        {
            if (_contextMenuForNode != null)
            {
                this.DoCreateFolder(_contextMenuForNode);
            }
        }

        private void miArchiveFolderDelete_Click(object sender, EventArgs e)
        {
            if (_contextMenuForNode != null)
            {
                this.DoDeleteFolder(_contextMenuForNode);
            }
        }

        private void DoDeleteFolder(TreeNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node.Tag is ITreeNodeInfo)
            {
                var nodeInfo = (ITreeNodeInfo)node.Tag;

                if (nodeInfo.UnderlyingObject is FolderTreeNode)
                {
                    FolderTreeNode ftn = (FolderTreeNode)nodeInfo.UnderlyingObject;
                    // The deletion runs in MessageActions. Only its outcome decides what happens
                    // next.
                    var deleteStatus = _messageOperations.DeleteFolders(new string[] { ftn.FullName });
                    switch (deleteStatus)
                    {
                        case MessageActions.DeleteResult.CancelledBeforeOperation:
                            // Nothing to do
                            break;

                        case MessageActions.DeleteResult.CancelledDuringOperation:
                        case MessageActions.DeleteResult.Completed:
                            // A deletion that completed or was cancelled midway may have removed
                            // folders, so the tree is reloaded and the active page rechecked.
                            this.RefreshMasterTree();
                            this.ResynchronizeMasterTreeSelectionOrClosePage();
                            break;
                    }
                }
            }
        }

        private void miArchiveFolderRename_Click(object sender, EventArgs e)
        {
            if (_contextMenuForNode != null)
            {
                this.DoMoveFolder(_contextMenuForNode, true);
            }
        }

        private void miArchiveFolderMoveTo_Click(object sender, EventArgs e)
        {
            if (_contextMenuForNode != null)
            {
                this.DoMoveFolder(_contextMenuForNode, false);
            }
        }

        private void DoMoveFolder(TreeNode node, bool rename)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node.Tag is ITreeNodeInfo && ((ITreeNodeInfo)node.Tag).UnderlyingObject is FolderTreeNode)
            {
                string fromFolder = ((FolderTreeNode)((ITreeNodeInfo)node.Tag).UnderlyingObject).FullName;
                string toFolder = null;

                if (rename)
                {
                    string[] fromPath = FolderPathHelper.ToPath(fromFolder);

                    // A path of one part is an archive. Only admins may rename archives.
                    bool isArchive = fromPath.Length == 1;
                    if (isArchive && !ClientContext.Current.UserInfo.IsAdmin)
                    {
                        MessageDisplay.Error(this, RalviRio.Common.SR.ExAccessDenied);
                        return;
                    }

                    string oldName = fromPath[fromPath.Length - 1];
                    string newName = oldName;

                    if (isArchive)
                    {
                        // Archive names get a note shown while the typed text has capital letters.
                        // The trimmed result is then lower-cased, so "Sales" becomes "sales".
                        newName = InputBox.Show(this, AdminToolsSR.ArchiveRenamePrompt, oldName, StringResources.MainFolderRenameCapitalLettersNote, text => text.Any(c => char.IsUpper(c)), false)?.Trim();
                    }
                    else
                    {
                        newName = InputBox.Show(this, StringResources.MainFolderRenamePrompt, oldName, null, null, false)?.Trim();
                    }

                    if (isArchive && newName != null)
                    {
                        newName = newName.ToLowerInvariant();
                    }

                    // Cancelling, or a name equal to the old one, does nothing. Renaming "sales"
                    // to "Sales" counts as unchanged, because the new name is lower-cased.
                    if (newName != null && oldName != newName)
                    {
                        fromPath[fromPath.Length - 1] = newName;
                        toFolder = FolderPathHelper.FromPath(fromPath);

                        if (isArchive)
                        {
                            // The server lists the warnings for the archive rename. If there are
                            // any, the user must confirm them, and declining stops the rename.
                            var warnings = ClientContext.Current.Intf.ArchiveGetRenameWarnings(fromFolder, toFolder);

                            if (warnings != ArchiveRenameWarning.None)
                            {
                                var confirmed = MessageDisplay.WarningYesNo(this, RenameWarningFormatter.GenerateText(warnings, fromFolder, toFolder));

                                if (!confirmed)
                                {
                                    return;
                                }
                            }
                        }
                        else if (ClientContext.Current.Intf.FolderExists(toFolder))
                        {
                            if (!MessageDisplay.ConfirmYesNo(this, StringResources.FolderRenameFolderExists))
                            {
                                return;
                            }
                        }
                    }
                }
                else
                {
                    string newParent;
                    // For a move, the user picks the new parent folder, which may be created in
                    // the dialog. With no parent chosen, nothing moves.
                    if (ArchiveFolderBrowserDialog.ShowDialog(this, null, ArchiveFolderBrowserDialog.Options.AllowCreate, true, out newParent, null))
                    {
                        if (newParent != null)
                        {
                            string[] fromPath = FolderPathHelper.ToPath(fromFolder);
                            string oldName = fromPath[fromPath.Length - 1];
                            // The folder's own name is encoded as a path part and appended to the
                            // new parent's path.
                            toFolder = newParent + "/" + FolderPathHelper.EncodePart(oldName);
                        }
                    }
                }

                if (toFolder != null)
                {
                    // The move runs on the server under a progress dialog that supplies a terminal
                    // ID. Renames and moves both go through FolderMove.
                    TerminalSimpleProgressDialog.Run(this, rename ? StringResources.MainFolderRenaming : StringResources.MainFolderMoving, false,
                        delegate(Guid terminalID)
                        {
                            ClientContext.Current.Intf.FolderMove(terminalID, fromFolder, toFolder);
                            return null;
                        });

                    // The moved folder's node may no longer exist, so after the reload the active
                    // page is either reselected or replaced by a blank page.
                    this.RefreshMasterTree();
                    this.ResynchronizeMasterTreeSelectionOrClosePage();
                }
            }
        }

        private void DoCreateFolder(TreeNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node.Tag is ITreeNodeInfo && ((ITreeNodeInfo)node.Tag).UnderlyingObject is FolderTreeNode)
            {
                FolderTreeNode ftn = (FolderTreeNode)((ITreeNodeInfo)node.Tag).UnderlyingObject;

                // Cancelling the name prompt creates nothing. The node is expanded before the
                // reload.
                string newName = InputBox.Show(this, StringResources.CreateFolderPrompt, false);
                if (newName != null)
                {
                    // The name is encoded as a path part and appended to the parent folder's full
                    // name.
                    ClientContext.Current.Intf.FolderCreate(ftn.FullName + "/" + FolderPathHelper.EncodePart(newName));
                    node.Expand();
                    this.RefreshMasterTree();
                }
            }
        }

        private ContextMenuStrip GetNodeContextMenu(TreeNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node.Tag is ITreeNodeInfo)
            {
                var nodeInfo = (ITreeNodeInfo)node.Tag;
                object underlyingObject = nodeInfo.UnderlyingObject;
                if (underlyingObject is FolderTreeNode)
                {
                    // Folders get the archive folder menu, and named search folders get the search
                    // folder menu. Other nodes get none.
                    return ctxArchiveFolder;
                }
                if (underlyingObject is SearchFolderKey && ((SearchFolderKey)underlyingObject).Name != null)
                {
                    return ctxSearchFolder;
                }
            }
            return null;
        }

        private void masterTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            // A right-click on a node with a menu selects that node first and records that the
            // mouse opened the menu.
            if (e.Button == MouseButtons.Right)
            {
                var node = this.masterTreeView.GetNodeAt(e.Location);
                if (node != null)
                {
                    var ctx = GetNodeContextMenu(node);
                    if (ctx != null)
                    {
                        if (masterTreeView.SelectedNode != node)
                        {
                            masterTreeView.SelectedNode = node;
                        }
                        _contextMenuForNode = node;
                        _contextMenuViaMouse = true;
                        ctx.Show(Cursor.Position);
                    }
                }
            }
        }

        private void ctxArchiveFolder_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // If a right-click changed the selection and the menu closed without a choice, the
            // selection goes back to the active page's node.
            if (_contextMenuViaMouse && e.CloseReason != ToolStripDropDownCloseReason.ItemClicked)
            {
                this.ResynchronizeMasterTreeSelectionOrClosePage();
            }
        }

        private static string GetFolderFromTreeNode(TreeNode node)
        {
            ITreeNodeInfo nodeInfo = node.Tag as ITreeNodeInfo;
            if (nodeInfo != null)
            {
                FolderTreeNode ftn = nodeInfo.UnderlyingObject as FolderTreeNode;
                if (ftn != null)
                {
                    return ftn.FullName;
                }
            }
            return null;
        }

        private void ctxArchiveFolder_Opening(object sender, CancelEventArgs e)
        {
            string folder = GetFolderFromTreeNode(_contextMenuForNode);
            // A folder whose path has one part is an archive.
            bool isArchive = (folder != null) ? (FolderPathHelper.ToPath(folder).Length == 1) : false;

            var userEffectiveRights = ClientContext.Current.UserEffectiveRights;

            // Export needs both the Export and ModifyExportProfiles rights, and Delete needs the
            // Delete right.
            miArchiveFolderExport.Enabled = ((userEffectiveRights & (UserRights.Export | UserRights.ModifyExportProfiles)) == (UserRights.Export | UserRights.ModifyExportProfiles));
            miArchiveFolderDelete.Enabled = ((userEffectiveRights & (UserRights.Delete)) == (UserRights.Delete));
            miArchiveFolderRename.Enabled = true;
            // An archive can be renamed but not moved.
            miArchiveFolderMoveTo.Enabled = !isArchive;

            // The wizard submenu is filled the first time the menu opens with export allowed, and
            // kept after that.
            if (miArchiveFolderExport.Enabled && miArchiveFolderExport.DropDownItems.Count == 0)
            {
                foreach (IExportWizard wizard in EnumExportWizards())
                {
                    var itemExport = new ToolStripMenuItem(
                        wizard.GetDisplayName(),
                        IconLoader.Load(wizard.GetImageKey(), 16),
                        miArchiveFolderExport_DropDownItem_Click);
                    itemExport.Tag = wizard;
                    miArchiveFolderExport.DropDownItems.Add(itemExport);
                }
            }
        }

        private void miArchiveFolderExport_DropDownItem_Click(object sender, EventArgs e)
        {
            // The rights are checked again when an item is clicked, this time through
            // IsAdminOrHasRights.
            if (!ClientContext.Current.UserInfo.IsAdminOrHasRights(UserRights.Export | UserRights.ModifyExportProfiles))
            {
                throw new ServerAccessDeniedException(null);
            }

            TreeNode node = _contextMenuForNode;
            if (node != null && node.Tag is ITreeNodeInfo && ((ITreeNodeInfo)node.Tag).UnderlyingObject is FolderTreeNode)
            {
                FolderTreeNode ftn = (FolderTreeNode)((ITreeNodeInfo)node.Tag).UnderlyingObject;
                var menuItem = sender as ToolStripMenuItem;
                if (menuItem != null)
                {
                    var wizard = menuItem.Tag as IExportWizard;
                    if (wizard != null)
                    {
                        bool dummy;
                        var profile = wizard.Run(this, out dummy) as ExportProfile;
                        if (profile != null)
                        {
                            // The wizard's profile is limited to this folder, owned by the current
                            // user, given a temporary name, and run through the editor.
                            var scope = new FolderExportScope(new RpcProfileAdapter(ClientContext.Current), ftn.FullName);
                            profile.Owner = ClientContext.Current.UserName;
                            profile.OverrideScope = scope;
                            profile.SetTemporaryName();

                            this.RunTemporaryExportProfile(profile);
                        }
                    }
                }
            }
        }

        private void ctxSearchFolder_Opening(object sender, CancelEventArgs e)
        {
            var userEffectiveRights = ClientContext.Current.UserEffectiveRights;

            miSearchFolderExport.Enabled = ((userEffectiveRights & (UserRights.Export | UserRights.ModifyExportProfiles)) == (UserRights.Export | UserRights.ModifyExportProfiles));
            miSearchFolderRename.Enabled = true;

            if (miSearchFolderExport.Enabled && miSearchFolderExport.DropDownItems.Count == 0)
            {
                foreach (IExportWizard wizard in EnumExportWizards())
                {
                    var itemExport = new ToolStripMenuItem(
                        wizard.GetDisplayName(),
                        IconLoader.Load(wizard.GetImageKey(), 16),
                        miSearchFolderExport_DropDownItem_Click);
                    itemExport.Tag = wizard;
                    miSearchFolderExport.DropDownItems.Add(itemExport);
                }
            }
        }

        private void miSearchFolderExport_DropDownItem_Click(object sender, EventArgs e)
        {
            if (!ClientContext.Current.UserInfo.IsAdminOrHasRights(UserRights.Export | UserRights.ModifyExportProfiles))
            {
                throw new ServerAccessDeniedException(null);
            }

            TreeNode node = _contextMenuForNode;
            if (node != null)
            {
                // The node's display text is used as the search folder name for the export scope.
                string searchFolderName = node.Text;
                var menuItem = sender as ToolStripMenuItem;
                if (menuItem != null)
                {
                    var wizard = menuItem.Tag as IExportWizard;
                    if (wizard != null)
                    {
                        bool dummy;
                        var profile = wizard.Run(this, out dummy) as ExportProfile;
                        if (profile != null)
                        {
                            var scope = new SearchExportScope(new RpcProfileAdapter(ClientContext.Current), searchFolderName);
                            profile.Owner = ClientContext.Current.UserName;
                            profile.OverrideScope = scope;
                            profile.SetTemporaryName();

                            this.RunTemporaryExportProfile(profile);
                        }
                    }
                }
            }
        }

        public IEnumerable<IExportWizard> EnumExportWizards()
        {
            // Because this is an iterator, the one-time initialization runs when enumeration
            // starts, not when the method is called.
            if (!_profileWizardManagerInitialized)
            {
                ProfileWizardManager.Initialize();
                _profileWizardManagerInitialized = true;
            }

            foreach (ProfileWizardGroup group in ProfileWizardManager.ExportBackupProfileWizardGroups)
            {
                foreach (ProfileWizardBase wizard in group.Wizards)
                {
                    yield return wizard;
                }
            }
        }

        InternetCache2 IPageHost.InternetCache
        {
            get { return _internetCache; }
        }

        private void btnGoHelp_Click(object sender, EventArgs e)
        {
            HelpService.ProcessHelpRequest(this);
        }

        private void miSearchFolderNewSearchQuery_Click(object sender, EventArgs e)
        {
            this.DoSearchFolderNewSearchQuery(_contextMenuForNode);
        }

        private void DoSearchFolderNewSearchQuery(TreeNode node)
        {
            if (node != null && node.Tag is ITreeNodeInfo)
            {
                ITreeNodeInfo nodeInfo = (ITreeNodeInfo)node.Tag;

                SearchFolderKey searchFolderKey = nodeInfo.UnderlyingObject as SearchFolderKey;
                if (searchFolderKey != null && searchFolderKey.Name != null)
                {
                    // Opens the search page with the search folder key as its only argument, so
                    // the page loads that saved search's criteria.
                    string[] searchPath = _masterTreeModel.GetWellKnownPagePath(WellKnownPage.Search);
                    if (searchPath != null)
                    {
                        this.OpenPage(searchPath, new object[] { searchFolderKey });
                    }
                }
            }
        }

        private void miSearchFolderRename_Click(object sender, EventArgs e)
        {
            this.DoSearchFolderRename(_contextMenuForNode);
        }

        private void DoSearchFolderRename(TreeNode node)
        {
            if (node != null && node.Tag is ITreeNodeInfo)
            {
                ITreeNodeInfo nodeInfo = (ITreeNodeInfo)node.Tag;

                SearchFolderKey searchFolderKey = nodeInfo.UnderlyingObject as SearchFolderKey;
                if (searchFolderKey != null && searchFolderKey.Name != null)
                {
                    // The tree is reloaded only if the rename went through.
                    if (SearchFolderManager.InteractiveRename(this, searchFolderKey))
                    {
                        this.RefreshMasterTree();
                    }
                }
            }
        }

        private void miSearchFolderDelete_Click(object sender, EventArgs e)
        {
            this.DoSearchFolderDelete(_contextMenuForNode);
        }

        private void DoSearchFolderDelete(TreeNode node)
        {
            if (node != null && node.Tag is ITreeNodeInfo)
            {
                ITreeNodeInfo nodeInfo = (ITreeNodeInfo)node.Tag;

                SearchFolderKey searchFolderKey = nodeInfo.UnderlyingObject as SearchFolderKey;
                if (searchFolderKey != null && searchFolderKey.Name != null)
                {
                    // The tree is reloaded only if the deletion went through.
                    if (SearchFolderManager.InteractiveDelete(this, searchFolderKey))
                    {
                        this.RefreshMasterTree();
                    }
                }
            }
        }

        public void ExecuteHomeCommand(string[] command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // A minimized window is restored and activated before the command runs, even an empty
            // one.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
            }
            this.Activate();

            if (command.Length >= 1)
            {
                string action = command[0];
                string[] cmdArgs;
                if (command.Length >= 2)
                {
                    // Everything after the first entry becomes the arguments, so ["archive", a, b]
                    // gives action "archive" with a and b.
                    cmdArgs = new string[command.Length - 1];
                    Array.Copy(command, 1, cmdArgs, 0, command.Length - 1);
                }
                else
                {
                    cmdArgs = new string[] { };
                }

                try
                {
                    this.InternalExecuteHomeCommand(action, new CommandArguments(cmdArgs));
                }
                catch (UserErrorException ex)
                {
                    MessageDisplay.Exception(this, ex);
                }
            }
        }

        private void InternalExecuteHomeCommand(string command, CommandArguments args)
        {
            // "archive" is the only command acted on. Other command names are ignored.
            if (command == "archive")
            {
                ProfileList profileList = ClientContext.Current.Intf.ProfileList(ClientContext.Current.UserName, 'I');

                // validate the specified profiles
                Dictionary<long, ProfileInfo> importProfiles = new Dictionary<long, ProfileInfo>();
                // The "id" argument is a comma-separated list of profile IDs. Blank entries,
                // non-numeric entries and IDs not in the list are skipped.
                string[] ids = args.RequireArgument("id").Split(',');
                foreach (string id in ids)
                {
                    var normalizedID = TextNormalizer.Normalize(id);
                    if (normalizedID != null)
                    {
                        long pid;
                        if (Int64.TryParse(normalizedID, out pid))
                        {
                            ProfileInfo pi = profileList.FindByProfileID(pid, false);
                            if (pi != null)
                            {
                                // Home restriction
                                Connector connector = ConnectorRegistry.GetConnector(pi.Connector, false);
                                // A connector whose profile count is over its Home limit throws
                                // before any profile runs.
                                if (connector != null && connector.ProfileCount(profileList) > connector.HomeImportProfileLimitation)
                                {
                                    throw new UserErrorException(StringResources.HomeMaxProfilesExceeded(connector.HomeImportProfileLimitation, connector.GetDisplayName()));
                                }

                                importProfiles.Add(pid, pi);
                            }
                        }
                    }
                }

                // run profiles in background
                foreach (var pair in importProfiles)
                {
                    var profileInfo = Profile2.FromProfileInfo(new RpcProfileAdapter(ClientContext.Current), pair.Value);
                    profileInfo.CheckExecutionTypeConsistency();

                    // Automatic server-side profiles are refused. Other server-side profiles are
                    // started on the server and tracked, and client-side ones run as local
                    // workers.
                    if (profileInfo.RunOnServerSide)
                    {
                        if (profileInfo.ServerSideExecution.Automatic)
                        {
                            throw new UserErrorException(AdminToolsSR.ProfMgrCantRunAutomaticProfile);
                        }

                        var serverWorkerID = ClientContext.Current.Intf.ServerWorkerRunProfile(profileInfo.ProfileID.Value, true, DebugLog.Enabled);
                        RegisterRunningServerWorker(serverWorkerID, profileInfo.ProfileID);
                    }
                    else
                    {
                        ProfileWorker worker = profileInfo.CreateWorker();
                        RunWorker(worker, profileInfo.ProfileID);
                    }
                }
            }
        }

        private void masterTreeView_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("RalviRioDataObject"))
            {
                var page = _activePage as PageFolderView;
                if (page != null)
                {
                    // Only drags whose data equals the active folder page's current selection
                    // identifier are accepted, so they come from that page's selection.
                    if (e.Data.GetData("RalviRioDataObject") as string == page.CurrentSelectionIdentifier)
                    {
                        var point = masterTreeView.PointToClient(new Point(e.X, e.Y));
                        var node = masterTreeView.GetNodeAt(point);
                        if (node != null)
                        {
                            // Only the first hover remembers the selection, and the node under the
                            // cursor is then selected.
                            if (_oldSelectionBeforeDragOp == null)
                            {
                                _oldSelectionBeforeDragOp = this.masterTreeView.SelectedNode;
                            }
                            this.masterTreeView.SelectedNode = node;
                            var underlyingObject = GetNodeUnderlyingObject(node);
                            // Only a folder below archive level accepts the drop. Archives and
                            // other nodes show no drop effect.
                            if (underlyingObject is FolderTreeNode && ((FolderTreeNode)underlyingObject).Level > 1)
                            {
                                e.Effect = DragDropEffects.Move;
                                return;
                            }
                        }

                    }
                }
            }
            e.Effect = DragDropEffects.None;
        }

        private void masterTreeView_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("RalviRioDataObject"))
            {
                var page = _activePage as PageFolderView;
                if (page != null)
                {
                    if (e.Data.GetData("RalviRioDataObject") as string == page.CurrentSelectionIdentifier)
                    {
                        // The drop target is the node DragOver selected last, checked again for
                        // being a folder below archive level.
                        var node = this.masterTreeView.SelectedNode;
                        if (node != null)
                        {
                            var ubj = GetNodeUnderlyingObject(node);
                            if (ubj is FolderTreeNode)
                            {
                                var ftn = (FolderTreeNode)ubj;
                                if (ftn.Level > 1)
                                {
                                    page.MoveCurrentSelectionTo(ftn.FullName);
                                }
                            }
                        }
                    }
                }
            }
            // The selection goes back after every drop, whether or not anything moved.
            this.InternalEndDragDropOperation();
        }

        private void masterTreeView_DragLeave(object sender, EventArgs e)
        {
            this.InternalEndDragDropOperation();
        }

        private void InternalEndDragDropOperation()
        {
            if (_oldSelectionBeforeDragOp != null)
            {
                masterTreeView.SelectedNode = _oldSelectionBeforeDragOp;
                _oldSelectionBeforeDragOp = null;
            }
        }

        private void btnDebugMenu_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private void miDebugAttachDebugger_Click(object sender, EventArgs e)
        {
        }

        private void miArchiveFolderSearch_Click(object sender, EventArgs e)
        {
            this.DoArchiveFolderSearch();
        }

        private void DoArchiveFolderSearch()
        {
            if (_contextMenuForNode != null)
            {
                string folder = GetFolderFromTreeNode(_contextMenuForNode);
                // Opens the search page with the folder as a single Folder field argument.
                this.OpenPage(WellKnownPage.Search, new object[] { new KeyValuePair<MessageSearchCriteria.Field, string>(MessageSearchCriteria.Field.Folder, folder) });
            }
        }
    }
}
