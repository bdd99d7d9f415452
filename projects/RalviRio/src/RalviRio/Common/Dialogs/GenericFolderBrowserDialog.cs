using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Common.Dialogs {

	/// <summary>
	/// Lets the user pick a folder of a folder tree (a mailbox's folders, the archive's folders, a directory's base DNs).
	/// Returns the chosen node, or null when cancelled.
	/// </summary>
	internal sealed class GenericFolderBrowserDialog : Form {

		private readonly TreeView treeView;
		private readonly Button btnOK;

		private GenericFolderBrowserDialog(FolderNode root, string title, string prompt, bool rootSelectable) {
			Text = title ?? string.Empty;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			Size = new Size(420, 480);

			var lblPrompt = new Label { Text = prompt ?? string.Empty, Dock = DockStyle.Top, AutoSize = false, Height = string.IsNullOrEmpty(prompt) ? 0 : 36, Padding = new Padding(6) };
			treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false };
			buttons.Controls.Add(btnCancel);
			buttons.Controls.Add(btnOK);
			Controls.Add(treeView);
			Controls.Add(lblPrompt);
			Controls.Add(buttons);
			AcceptButton = btnOK;
			CancelButton = btnCancel;

			if (root != null) {
				TreeNode rootNode = AddNode(treeView.Nodes, root);
				rootNode.Expand();
			}
			treeView.AfterSelect += delegate {
				btnOK.Enabled = treeView.SelectedNode != null && (rootSelectable || treeView.SelectedNode.Parent != null);
			};
			treeView.NodeMouseDoubleClick += delegate {
				if (btnOK.Enabled) {
					DialogResult = DialogResult.OK;
				}
			};
		}

		private static TreeNode AddNode(TreeNodeCollection nodes, FolderNode folder) {
			var node = new TreeNode(folder.DisplayText ?? folder.Name ?? string.Empty) { Tag = folder };
			nodes.Add(node);
			if (folder.Folders != null) {
				foreach (FolderNode child in folder.Folders) {
					AddNode(node.Nodes, child);
				}
			}
			return node;
		}

		private FolderNode SelectedFolder {
			get { return treeView.SelectedNode == null ? null : (FolderNode)treeView.SelectedNode.Tag; }
		}

		/// <summary>
		/// Shows the tree under root; rootSelectable lets the user choose the root itself.
		/// </summary>
		public static FolderNode ShowDialog(IWin32Window owner, FolderNode root, string title, bool rootSelectable) {
			bool? disableCreateNewFolder = null;
			return ShowDialog(owner, root, title, null, rootSelectable, ref disableCreateNewFolder);
		}

		/// <summary>
		/// Shows the tree under root with a prompt above it. The dialog creates no folders: disableCreateNewFolder is
		/// set to true.
		/// </summary>
		public static FolderNode ShowDialog(IWin32Window owner, FolderNode root, string title, string prompt, bool rootSelectable, ref bool? disableCreateNewFolder) {
			disableCreateNewFolder = true;
			using (var dialog = new GenericFolderBrowserDialog(root, title, prompt, rootSelectable)) {
				return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.SelectedFolder : null;
			}
		}
	}
}
