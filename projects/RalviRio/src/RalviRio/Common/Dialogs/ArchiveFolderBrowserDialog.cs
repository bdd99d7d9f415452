/*
 * Shows a modal tree of archive folders fetched from the client interface and returns the full
 * name of the folder the user picks. The static ShowDialog builds the dialog, loads the tree
 * through DoRefresh, sets button visibility from Options, preselects initialFolder and then shows
 * it. DoRefresh turns the root's child folders into top-level nodes, merges in extra paths as
 * virtual folders built in memory with no server call, then sorts by text. The New Folder button
 * creates the folder on the server, reloads the whole tree and selects the new folder.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Common.Dialogs
{
	internal sealed class ArchiveFolderBrowserDialog : MSForm
	{
		/// <summary>
		/// Used as the displayed text of the "default" folder in the Home product. SetCurrentFolder
		/// puts it in the first path segment, so the two uses must stay equal.
		/// </summary>
		private string _homeNodeText = "RalviRio Home";

		/// <summary>
		/// The true default only holds when the public constructor is used; the private one always
		/// overwrites it.
		/// </summary>
		private readonly bool filterIfAdminPreviewBlocked = true;
		private readonly bool limitArchivesToFirstLevel;
		private readonly List<string> additionalFolders;

		public ArchiveFolderBrowserDialog()
		{
			InitializeComponent();

			treeView.ImageList = ImageListFactory.CreateImageList(16, new Padding(0), new Bitmap[] { Icons.FolderClosed16 });

			localizer.Execute(GetType().Assembly);

			if (UiSelfTest.__UISelfTestContext)
			{
				return;
			}

			treeView.ItemHeight = DpiScaler.Apply(18);
		}

		/// <summary>
		/// Chains to the public constructor first, so designer setup and localization run before
		/// the options are stored.
		/// </summary>
		private ArchiveFolderBrowserDialog(bool filterIfAdminPreviewBlocked, bool limitToFirstLevel, List<string> additionalFolders = null) : this()
		{
			this.filterIfAdminPreviewBlocked = filterIfAdminPreviewBlocked;
			limitArchivesToFirstLevel = limitToFirstLevel;
			this.additionalFolders = additionalFolders;
		}

		[Flags]
		public enum Options
		{
			None = 0,
			AllowCreate = 1,
			AllReadableFoldersSelectable = 2,
			/// <summary>
			/// When set, only the direct child folders of the root node can be selected
			/// </summary>
			LimitArchivesToFirstLevel = 4
		}

		public static bool ShowDialog(IWin32Window owner, string initialFolder, Options options, bool filterIfAdminPreviewBlocked, out string selectedFolder, List<string> additionalFolders = null)
		{
			using (var dialog = new ArchiveFolderBrowserDialog(filterIfAdminPreviewBlocked, FlagsHelper.IsSet(options, Options.LimitArchivesToFirstLevel), additionalFolders))
			{
				dialog.DoRefresh();
				dialog.btnNewFolder.Visible = FlagsHelper.IsSet(options, Options.AllowCreate);
				dialog.btnAllReadableFolders.Visible = FlagsHelper.IsSet(options, Options.AllReadableFoldersSelectable);
				// When New Folder is hidden, the all-readable button moves into its slot so no gap
				// is left.
				if (FlagsHelper.IsSet(options, Options.AllReadableFoldersSelectable) && !FlagsHelper.IsSet(options, Options.AllowCreate))
				{
					dialog.btnAllReadableFolders.Left = dialog.btnNewFolder.Left;
				}
				if (initialFolder != null)
				{
					dialog.SetCurrentFolder(initialFolder);
				}
				// the folder chosen when OK is pressed: on Mono a closed dialog's tree has no selected node any more
				FolderTreeNode folder = null;
				dialog.btnOK.Click += (sender, e) => folder = GetNodeFolder(dialog.treeView.SelectedNode);
				var res = dialog.ShowDialog(owner);
				if (res == DialogResult.OK)
				{
					// OK with no folder node selected still returns true, but with a null folder.
					if (folder != null)
					{
						selectedFolder = folder.FullName;
					}
					else
					{
						selectedFolder = null;
					}
					return true;
				}
				// Ignore is the DialogResult of the all-readable button, so that choice returns
				// true with no folder.
				if (res == DialogResult.Ignore)
				{
					selectedFolder = null;
					return true;
				}
				selectedFolder = null;
				return false;
			}
		}

		private bool SetCurrentFolder(string folder)
		{
			var nodes = FolderPathHelper.ToPath(folder);
			// In Home the "default" node shows the home text instead of its name, so the first
			// segment is swapped to let the path match the displayed tree.
			if (ProductInfo.ProductType == ProductType.Home && nodes != null && nodes.Length > 0)
			{
				nodes[0] = _homeNodeText;
			}
			var node = this.treeView.FindNodeByPath(nodes);
			if (node != null)
			{
				this.treeView.SelectedNode = node;
				return true;
			}
			return false;
		}

		private void DoRefresh()
		{
			var folders = new List<ITreeNodeInfo>();
			var rootFolder = ClientContext.Current.Intf.FolderGetChildFolders(null, 1, this.filterIfAdminPreviewBlocked);
			if (rootFolder.HasChildFolders)
			{
				foreach (var folder in rootFolder.ChildFolders)
				{
					if (limitArchivesToFirstLevel)
					{
						// Each top-level folder gets an empty child list before its node is built,
						// so the tree goes no deeper from the server data.
						folder.SetChildFolders(new FolderTreeNode[0]);
					}

					var node = new FolderNode2(ClientContext.Current.Intf, folder, null);
					if (ProductInfo.ProductType == ProductType.Home)
					{
						// Home keeps only the folder named "default", compared case-insensitively,
						// and shows it under the home text.
						if (string.Compare(folder.Name, "default", StringComparison.InvariantCultureIgnoreCase) != 0)
						{
							continue;
						}
						node.OverrideText = this._homeNodeText;
					}
					folders.Add(node);
				}
			}

			if (additionalFolders?.Count > 0)
			{
				foreach (var additionalFolder in additionalFolders)
				{
					AddFolderToTreeViewModel(FolderPathHelper.ToPath(additionalFolder), folders, rootFolder);
				}
			}

			// The cast holds because every entry added to folders in this method is a FolderNode2.
			folders.Sort((a, b) => String.Compare(((FolderNode2)a).Text, ((FolderNode2)b).Text, StringComparison.CurrentCultureIgnoreCase));
			this.treeView.Load(folders);
		}

		/// <summary>
		/// Adds a new folder to the tree view model
		/// </summary>
		private void AddFolderToTreeViewModel(string[] folderPath, List<ITreeNodeInfo> model, FolderTreeNode rootFolder)
		{
			if (folderPath == null)
			{
				throw new ArgumentNullException(nameof(folderPath));
			}

			if (folderPath.Length == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(folderPath));
			}

			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			if (rootFolder == null)
			{
				throw new ArgumentNullException(nameof(rootFolder));
			}

			//The root folder is already here, so we want to match the next folder
			var match = (FolderNode2)model.FirstOrDefault(x => x.Text == folderPath[0] || (x.UnderlyingObject as FolderTreeNode)?.Name == folderPath[0]);

			if (match != null)
			{
				// Example: for ["a","b","c"], a top node whose text or name is "a" gets ["b","c"]
				// merged under it. With no such node, "a", "b" and "c" are created as a chain
				// under rootFolder and "a" becomes a new top-level node.
				AppendVirtualFolder(folderPath.Skip(1).ToArray(), match);
			}
			else
			{
				//If there's no match, we can just append a completely new folder
				var newFolder = CreateVirtualFolder(folderPath, rootFolder);
				model.Add(new FolderNode2(ClientContext.Current.Intf, newFolder, null));
			}
		}

		/// <summary>
		/// Adds a virtual folder to the treeview
		/// </summary>
		private static void AppendVirtualFolder(string[] folderPath, FolderNode2 node)
		{
			if (folderPath.Length == 0)
			{
				return;
			}

			if (node.HasChildren)
			{
				// Below the top level a segment is matched on displayed text only, not on folder
				// name.
				var match = (FolderNode2)node.Children.FirstOrDefault(x => x.Text == folderPath[0]);
				if (match != null)
				{
					//If there's a segment we can match, we want to recursively move on
					if (folderPath.Length > 1)
					{
						// If the last segment already exists, nothing is added.
						AppendVirtualFolder(folderPath.Skip(1).ToArray(), match);
					}
				}
				else
				{
					//No match, create subfolders
					CreateVirtualFolder(folderPath, (FolderTreeNode)node.UnderlyingObject);
				}
			}
			else
			{
				//We don't have subfolders, create subfolders
				CreateVirtualFolder(folderPath, (FolderTreeNode)node.UnderlyingObject);
			}

			// Runs on every call with a non-empty path, after the underlying folder may have
			// gained children.
			node.ResetChildren();
		}


		/// <summary>
		/// Creates a new virtual subfolder path from the provided folder array under the given parentFolder
		/// </summary>
		private static FolderTreeNode CreateVirtualFolder(string[] folderPath, FolderTreeNode parentFolder)
		{
			if (folderPath.Length == 0) return null;
			var newFolder = new FolderTreeNode(parentFolder, folderPath[0], false);

			if (parentFolder != null)
			{
				// The parent's children are copied into a new list, the new folder is appended and
				// the list is set back on the parent.
				var newChildren = parentFolder.HasChildFolders ? parentFolder.ChildFolders.ToList() : new List<FolderTreeNode>();

				newChildren.Add(newFolder);
				parentFolder.SetChildFolders(newChildren);
			}

			if (folderPath.Length > 1)
			{
				// Recursion makes each following segment a child of the folder just created:
				// ["x","y"] gives x under the parent and y under x.
				CreateVirtualFolder(folderPath.Skip(1).ToArray(), newFolder);
			}

			return newFolder;
		}

		private static FolderTreeNode GetNodeFolder(TreeNode node)
		{
			if (node == null) return null;

			// Returns null when there is no node, the Tag is not an ITreeNodeInfo, or its object
			// is not a FolderTreeNode.
			var cast = node.Tag as ITreeNodeInfo;
			if (cast == null) return null;

			return cast.UnderlyingObject as FolderTreeNode;
		}

		private void btnNewFolder_Click(object sender, EventArgs e)
		{
			var node = treeView.SelectedNode;
			// Without a selected node backed by a folder, the button does nothing.
			if (node == null) return;
			node.Expand();
			var folder = GetNodeFolder(node);
			if (folder == null) return;
			var name = InputBox.Show(this, SR.ArchiveFolderBrowserNewPrompt, false);
			// A null answer from the input box ends the action with no folder created.
			if (name == null) return;
			// The typed name is encoded as one part and joined to the parent's full name with "/".
			var fullPath = folder.FullName + "/" + FolderPathHelper.EncodePart(name);
			ClientContext.Current.Intf.FolderCreate(fullPath);
			// The tree is reloaded from the server and the new path is then selected in the fresh
			// tree.
			DoRefresh();
			SetCurrentFolder(fullPath);
		}

		private IContainer components;
		private MSButton btnCancel;
		private MSButton btnOK;
		private ResourceLocalizer localizer;
		private MSTreeView treeView;
		private MSButton btnNewFolder;
		private MSLabel lblPrompt;
		private MSButton btnAllReadableFolders;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The OK, Cancel and all-readable buttons return OK, Cancel and Ignore, which ShowDialog
		/// maps to its result.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			TreeNode treeNode1 = new TreeNode("Node0");
			TreeNode treeNode2 = new TreeNode("Node1");
			TreeNode treeNode3 = new TreeNode("Node3");
			TreeNode treeNode4 = new TreeNode("Node4");
			TreeNode treeNode5 = new TreeNode("Node5");
			TreeNode treeNode6 = new TreeNode("Node2", new TreeNode[] { treeNode3, treeNode4, treeNode5 });
			this.btnCancel = new MSButton();
			this.btnOK = new MSButton();
			this.localizer = new ResourceLocalizer(this.components);
			this.treeView = new MSTreeView();
			this.btnNewFolder = new MSButton();
			this.lblPrompt = new MSLabel();
			this.btnAllReadableFolders = new MSButton();
			((ISupportInitialize)this.localizer).BeginInit();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(332, 277);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new Size(85, 23);
			this.btnCancel.TabIndex = 4;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(241, 277);
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName(this.btnOK, "");
			this.localizer.SetResourceName(this.btnOK, "OK");
			this.btnOK.Size = new Size(85, 23);
			this.btnOK.TabIndex = 3;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "ArchiveFolderBrowserDialog_";
			this.localizer.ResourceSource = "RalviRio.Common.UI";
			// 
			// treeView
			// 
			this.treeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.treeView.HideSelection = false;
			this.treeView.ImageIndex = 0;
			this.treeView.ItemHeight = 18;
			this.treeView.Location = new Point(12, 35);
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
			this.treeView.Nodes.AddRange(new TreeNode[] { treeNode1, treeNode2, treeNode6 });
			this.localizer.SetPropertyName(this.treeView, "");
			this.localizer.SetResourceName(this.treeView, "");
			this.treeView.SelectedImageIndex = 0;
			this.treeView.Size = new Size(405, 232);
			this.treeView.TabIndex = 0;
			// 
			// btnNewFolder
			// 
			this.btnNewFolder.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnNewFolder.Location = new Point(12, 277);
			this.btnNewFolder.Name = "btnNewFolder";
			this.localizer.SetPropertyName(this.btnNewFolder, "");
			this.localizer.SetResourceName(this.btnNewFolder, "NewFolder");
			this.btnNewFolder.Size = new Size(85, 23);
			this.btnNewFolder.TabIndex = 1;
			this.btnNewFolder.UseVisualStyleBackColor = true;
			this.btnNewFolder.Click += new EventHandler(this.btnNewFolder_Click);
			// 
			// lblPrompt
			// 
			this.lblPrompt.AutoSize = true;
			this.lblPrompt.Location = new Point(12, 12);
			this.lblPrompt.Name = "lblPrompt";
			this.localizer.SetPropertyName(this.lblPrompt, "");
			this.localizer.SetResourceName(this.lblPrompt, "DefaultPrompt");
			this.lblPrompt.Size = new Size(92, 13);
			this.lblPrompt.TabIndex = 5;
			// 
			// btnAllReadableFolders
			// 
			this.btnAllReadableFolders.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnAllReadableFolders.DialogResult = DialogResult.Ignore;
			this.btnAllReadableFolders.Location = new Point(103, 277);
			this.btnAllReadableFolders.Name = "btnAllReadableFolders";
			this.localizer.SetPropertyName(this.btnAllReadableFolders, "");
			this.localizer.SetResourceName(this.btnAllReadableFolders, "AllReadableFolders");
			this.btnAllReadableFolders.Size = new Size(120, 23);
			this.btnAllReadableFolders.TabIndex = 2;
			this.btnAllReadableFolders.UseVisualStyleBackColor = true;
			// 
			// ArchiveFolderBrowserDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(429, 312);
			this.Controls.Add(this.btnAllReadableFolders);
			this.Controls.Add(this.lblPrompt);
			this.Controls.Add(this.btnNewFolder);
			this.Controls.Add(this.treeView);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ArchiveFolderBrowserDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "DefaultTitle");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.CenterParent;
			((ISupportInitialize)this.localizer).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
