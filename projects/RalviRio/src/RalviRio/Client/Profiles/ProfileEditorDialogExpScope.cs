/*
 * Presents the export-scope page of the profile editor wizard: a folder tree to pick what is
 * exported and two radio buttons for the EML or MSG format. PageShowing reads the template's
 * stored scope and format and decides whether the page is needed at all. On first display it
 * builds the tree from ExportScope.CreateBrowseTree and preselects the saved values. PageAccepting
 * later writes the chosen scope, taken from the selected node's Tag, and the format into the
 * dialog's working profile. The two special flags set in PageShowing steer PageAccepting, so
 * PageShowing must run first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.Profiles
{
    /// <summary>
    /// This user control implements the export scope selection page
    /// of <see cref="ProfileEditorDialog"/>.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class ProfileEditorDialogExpScope : MSUserControl, IPageValidation
    {
        /// <summary>
        /// True when the template carries a fixed OverrideScope; the tree is then hidden and only
        /// the format choice remains.
        /// </summary>
        private bool specialHasOverrideScope;
        /// <summary>
        /// True when the template's ExportSupportsAnyFiles is false; the format panel is then
        /// hidden and PageAccepting stores a null ScopeFormat.
        /// </summary>
        private bool specialEmailOnly;

        /// <summary>
        /// Owning wizard: ProfileTemplate is only read here and Profile is written. It stays null
        /// when the parameterless constructor is used.
        /// </summary>
        private ProfileEditorDialog dialog;

        private System.ComponentModel.IContainer components;
        private RalviRio.Controls.MSLabel lblEMLDesc;
        private System.Windows.Forms.RadioButton rdbEML;
        private RalviRio.Controls.MSLabel lblMSGDesc;
        private System.Windows.Forms.RadioButton rdbMSG;
        private System.Windows.Forms.Panel pnlScope;
        private RalviRio.Controls.MSTreeView treeView;
        private ResourceLocalizer localizer;

        /// <summary>
        /// Makes tree filling and default selection happen once, so returning to the page keeps the
        /// user's choices.
        /// </summary>
        private bool isFirstShow = true;

        /// <overloads>Initializes a new instance of the <see cref="ProfileEditorDialogExpScope" /> class.</overloads>
        /// <summary>
        /// This method is only here to satisfy the Forms designer.
        /// </summary>
        public ProfileEditorDialogExpScope()
        {
            InitializeComponent();

            // Every node created later uses image index 0, so this single folder icon serves all
            // of them.
            this.treeView.ImageList = ImageListFactory.CreateImageList(
                16, new Padding(0), new Bitmap[] { Icons.FolderClosed16 });

            this.localizer.Execute(this.GetType().Assembly);
            // The designer sets 18 pixels; the height is rescaled here for the current DPI.
            this.treeView.ItemHeight = DpiScaler.Apply(18);
        }

        /// <param name="dialog">See the <see cref="dialog" /> field.</param>
        public ProfileEditorDialogExpScope(ProfileEditorDialog dialog)
            : this()
        {
            this.dialog = dialog;
        }

        #region IPageValidation Members
        /// <summary>
        /// This method is called when the page is shown to the user.
        /// </summary>
        /// <param name="testOnly">If true, the method may not change anything but only check if the page is to be shown.</param>
        /// <returns>True on success, false to skip this page.</returns>
        public bool PageShowing(bool testOnly)
        {
            // Templates that are not export profiles skip this page.
            ExportProfile template = dialog.ProfileTemplate as ExportProfile;
            if (template == null)
                return false;

            string scope = template.Scope;
            string scopeFormat = template.ScopeFormat;

            ExportScope selectedScope = null;
            if (scope != null)
                selectedScope = ExportScope.Deserialize(new RpcProfileAdapter(ClientContext.Current), scope);

            specialHasOverrideScope = template.OverrideScope != null;

            specialEmailOnly = !template.ExportSupportsAnyFiles;

            // With a fixed scope and no format to choose there is nothing to ask, so the profile
            // is filled directly and the page skipped. This happens even when testOnly is true.
            if (specialHasOverrideScope && specialEmailOnly)
            {
                // We can skip this page

                ExportProfile profile = dialog.Profile as ExportProfile;

                profile.OverrideScope = template.OverrideScope;
                profile.Scope = null;
                profile.ScopeFormat = null;

                return false;
            }

            // Test-only callers stop here, before any title or control is changed.
            if (testOnly)
                return true;

            this.dialog.SetPageTitle(StringResources.ProfileEditorDialogExpScope);

            if (isFirstShow)
            {
                isFirstShow = false;

                // Email-only hides the format panel; a fixed scope instead hides the tree and
                // defaults the format to EML.
                if (specialEmailOnly)
                {
                    pnlScope.Hide();
                }
                else if (specialHasOverrideScope)
                {
                    rdbEML.Checked = true;
                    treeView.Hide();
                }

                // The tree is only built when the user actually picks a scope.
                if (!specialHasOverrideScope)
                {
                    FolderNode root = ExportScope.CreateBrowseTree(new RpcProfileAdapter(ClientContext.Current));
                    FillTreeView(treeView, root);
                }

                // Set defaults

                if (!specialHasOverrideScope)
                {
                    // Any stored format other than "MSG", including null, falls back to EML.
                    if (scopeFormat == "MSG")
                        rdbMSG.Checked = true;
                    else
                        rdbEML.Checked = true;

                    // This replaces FillTreeView's default selection of the first root node; if no
                    // Tag equals the stored scope, that first node stays selected.
                    if (scope != null)
                        TreeViewSelectNodeByTag(treeView, scope);
                }
            }

            return true;
        }

        /// <summary>
        /// This method is called after the user has decided to continue to the next page, but before the page is removed.
        /// It should check the given data and return false if it's not valid.
        /// If returning true, the data is saved between page changes.
        /// </summary>
        /// <returns>True to allow the page to be removed, false to keep the page in display.</returns>
        public bool PageAccepting()
        {
            ExportProfile template = (ExportProfile)dialog.ProfileTemplate;
            ExportProfile profile = (ExportProfile)dialog.Profile;

            // With a fixed scope the tree is ignored and only the radio buttons decide
            // ScopeFormat.
            if (specialHasOverrideScope)
            {
                profile.OverrideScope = template.OverrideScope;
                profile.Scope = null;

                if (rdbEML.Checked)
                    profile.ScopeFormat = "EML";
                else
                    profile.ScopeFormat = "MSG";
            }
            else if (specialEmailOnly)
            {
                profile.Scope = this.GetScopeFromTree();
                profile.ScopeFormat = null;
            }
            else if (rdbEML.Checked)
            {
                profile.Scope = this.GetScopeFromTree();
                profile.ScopeFormat = "EML";
            }
            else if (rdbMSG.Checked)
            {
                profile.Scope = this.GetScopeFromTree();
                profile.ScopeFormat = "MSG";
            }
            else
            {
                // Reached only when neither radio button is checked.
                throw new InvalidOperationException();
            }

            // The page is accepted only when some scope exists; for example, an empty tree or a
            // node with a null Tag gives a null Scope and keeps the page displayed.
            return profile.Scope != null || profile.OverrideScope != null;
        }
        #endregion

        /// <summary>
        /// Returns null when nothing is selected or the selected Tag is not a string.
        /// </summary>
        private string GetScopeFromTree()
        {
            TreeNode selectedNode = treeView.SelectedNode;
            if (selectedNode == null)
                return null;
            return selectedNode.Tag as string;
        }

        private static void FillTreeView(TreeView treeView, FolderNode root)
        {
            // EndUpdate sits in finally so redrawing resumes even if building the nodes throws.
            treeView.BeginUpdate();
            try
            {
                treeView.Nodes.Clear();

                foreach (FolderNode child in root.Folders)
                {
                    TreeNode node = CreateNode(treeView.Nodes, child);
                    // When the root has at most two top-level folders, each is expanded; three or
                    // more stay collapsed.
                    if (root.Folders.Count <= 2)
                        node.Expand();
                }

                // Preselects the first node so a scope is available without any click.
                if (treeView.Nodes.Count > 0)
                    treeView.SelectedNode = treeView.Nodes[0];
            }
            finally
            {
                treeView.EndUpdate();
            }
        }

        private static TreeNode CreateNode(TreeNodeCollection coll, FolderNode folder)
        {
            TreeNode node = coll.Add(folder.DisplayText);
            node.ImageIndex = 0;
            // Only string keys become the Tag; any other key leaves Tag null, and such a node
            // yields no scope when selected.
            node.Tag = folder.Key as string;
            // A key of false greys the node out.
            if (folder.Key is bool && !(bool)folder.Key)
                node.ForeColor = Color.Silver;

            foreach (FolderNode child in folder.Folders)
                CreateNode(node.Nodes, child);

            return node;
        }

        private static void TreeViewSelectNodeByTag(TreeView treeView, object tag)
        {
            InternalTreeViewSelectNodeByTag(treeView, treeView.Nodes, tag);
        }

        /// <summary>
        /// Depth-first search in display order: a node is checked before its children, and the
        /// first match stops the whole search by returning true.
        /// </summary>
        private static bool InternalTreeViewSelectNodeByTag(TreeView treeView, TreeNodeCollection nodes, object tag)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag != null && node.Tag.Equals(tag))
                {
                    treeView.SelectedNode = node;
                    return true;
                }

                if (InternalTreeViewSelectNodeByTag(treeView, node.Nodes, tag))
                    return true;
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Node0");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Node1");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Node3");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Node4");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Node5");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Node2", new System.Windows.Forms.TreeNode[] { treeNode3, treeNode4, treeNode5 });
            this.lblEMLDesc = new RalviRio.Controls.MSLabel();
            this.rdbEML = new System.Windows.Forms.RadioButton();
            this.lblMSGDesc = new RalviRio.Controls.MSLabel();
            this.rdbMSG = new System.Windows.Forms.RadioButton();
            this.pnlScope = new System.Windows.Forms.Panel();
            this.treeView = new RalviRio.Controls.MSTreeView();
            this.localizer = new ResourceLocalizer(this.components);
            this.pnlScope.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            //
            // lblEMLDesc
            //
            this.lblEMLDesc.AutoSize = true;
            this.lblEMLDesc.Location = new System.Drawing.Point(29, 23);
            this.lblEMLDesc.Name = "lblEMLDesc";
            this.localizer.SetPropertyName(this.lblEMLDesc, "");
            this.localizer.SetResourceName(this.lblEMLDesc, "EMLDesc");
            this.lblEMLDesc.Size = new System.Drawing.Size(65, 13);
            this.lblEMLDesc.TabIndex = 22;
            //
            // rdbEML
            //
            this.rdbEML.AutoSize = true;
            this.rdbEML.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.rdbEML.Location = new System.Drawing.Point(0, 3);
            this.rdbEML.Name = "rdbEML";
            this.localizer.SetPropertyName(this.rdbEML, "");
            this.localizer.SetResourceName(this.rdbEML, "EML");
            this.rdbEML.Size = new System.Drawing.Size(65, 17);
            this.rdbEML.TabIndex = 0;
            //
            // lblMSGDesc
            //
            this.lblMSGDesc.AutoSize = true;
            this.lblMSGDesc.Location = new System.Drawing.Point(29, 63);
            this.lblMSGDesc.Name = "lblMSGDesc";
            this.localizer.SetPropertyName(this.lblMSGDesc, "");
            this.localizer.SetResourceName(this.lblMSGDesc, "MSGDesc");
            this.lblMSGDesc.Size = new System.Drawing.Size(67, 13);
            this.lblMSGDesc.TabIndex = 24;
            //
            // rdbMSG
            //
            this.rdbMSG.AutoSize = true;
            this.rdbMSG.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.rdbMSG.Location = new System.Drawing.Point(0, 43);
            this.rdbMSG.Name = "rdbMSG";
            this.localizer.SetPropertyName(this.rdbMSG, "");
            this.localizer.SetResourceName(this.rdbMSG, "MSG");
            this.rdbMSG.Size = new System.Drawing.Size(68, 17);
            this.rdbMSG.TabIndex = 1;
            //
            // pnlScope
            //
            this.pnlScope.Controls.Add(this.rdbEML);
            this.pnlScope.Controls.Add(this.lblEMLDesc);
            this.pnlScope.Controls.Add(this.rdbMSG);
            this.pnlScope.Controls.Add(this.lblMSGDesc);
            this.pnlScope.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlScope.Location = new System.Drawing.Point(0, 0);
            this.pnlScope.Name = "pnlScope";
            this.localizer.SetPropertyName(this.pnlScope, "");
            this.localizer.SetResourceName(this.pnlScope, "");
            this.pnlScope.Size = new System.Drawing.Size(380, 87);
            this.pnlScope.TabIndex = 27;
            //
            // treeView
            //
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.ImageIndex = 0;
            this.treeView.ItemHeight = 18;
            this.treeView.Location = new System.Drawing.Point(0, 87);
            this.treeView.Name = "treeView";
            treeNode1.Name = "Node0";
            treeNode1.Text = "Node0";
            treeNode2.Name = "Node1";
            treeNode2.Text = "Node1";
            treeNode3.Name = "Node3";
            treeNode3.Text = "Node3";
            treeNode4.Name = "Node4";
            treeNode4.Text = "Node4";
            treeNode5.Name = "Node5";
            treeNode5.Text = "Node5";
            treeNode6.Name = "Node2";
            treeNode6.Text = "Node2";
            this.treeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] { treeNode1, treeNode2, treeNode6 });
            this.localizer.SetPropertyName(this.treeView, "");
            this.localizer.SetResourceName(this.treeView, "");
            this.treeView.SelectedImageIndex = 0;
            this.treeView.Size = new System.Drawing.Size(380, 173);
            this.treeView.TabIndex = 28;
            //
            // localizer
            //
            this.localizer.ResourcePrefix = "PEDExportScope_";
            this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
            //
            // ProfileEditorDialogExpScope
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.pnlScope);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "ProfileEditorDialogExpScope";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(380, 260);
            this.pnlScope.ResumeLayout(false);
            this.pnlScope.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
