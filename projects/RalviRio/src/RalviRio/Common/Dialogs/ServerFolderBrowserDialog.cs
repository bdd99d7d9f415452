using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RalviRio.Common.Dialogs {

	/// <summary>
	/// Lets the administrator pick a directory on the server: the server's drives (FileSystemGetSubdirs of no
	/// directory: "path|description" lines) and their subdirectories (one name a line), read as nodes expand. With
	/// confirmCreation a typed path that does not exist is created on the server after asking. Returns the path, or
	/// null when cancelled.
	/// </summary>
	internal sealed class ServerFolderBrowserDialog : Form {

		private const string NotLoaded = "\0";

		private readonly TreeView treeView;
		private readonly TextBox edtPath;
		private readonly bool confirmCreation;

		private ServerFolderBrowserDialog(string title, bool confirmCreation, string initialPath) {
			this.confirmCreation = confirmCreation;
			Text = title ?? string.Empty;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			Size = new Size(460, 500);

			treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
			edtPath = new TextBox { Dock = DockStyle.Bottom, Text = initialPath ?? string.Empty };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var btnOK = new Button { Text = "OK" };
			btnOK.Click += BtnOK_Click;
			buttons.Controls.Add(btnCancel);
			buttons.Controls.Add(btnOK);
			Controls.Add(treeView);
			Controls.Add(edtPath);
			Controls.Add(buttons);
			AcceptButton = btnOK;
			CancelButton = btnCancel;

			treeView.BeforeExpand += (sender, e) => LoadChildren(e.Node);
			treeView.AfterSelect += (sender, e) => edtPath.Text = (string)e.Node.Tag;
			AddChildren(treeView.Nodes, null);
		}

		private static string[] GetSubdirs(string directory) {
			string text = ClientContext.Current.Intf.FileSystemGetSubdirs(directory) ?? string.Empty;
			return text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
		}

		private static void AddChildren(TreeNodeCollection nodes, string directory) {
			foreach (string line in GetSubdirs(directory)) {
				string path, text;
				if (directory == null) {
					int bar = line.IndexOf('|');
					path = bar < 0 ? line : line.Substring(0, bar);
					text = bar < 0 ? line : line.Substring(bar + 1);
				} else {
					path = Path.Combine(directory, line);
					text = line;
				}
				var node = new TreeNode(text) { Tag = path };
				node.Nodes.Add(NotLoaded);
				nodes.Add(node);
			}
		}

		private static void LoadChildren(TreeNode node) {
			if (node.Nodes.Count == 1 && node.Nodes[0].Text == NotLoaded) {
				node.Nodes.Clear();
				AddChildren(node.Nodes, (string)node.Tag);
			}
		}

		private void BtnOK_Click(object sender, EventArgs e) {
			string path = edtPath.Text.Trim();
			if (path.Length == 0) {
				return;
			}
			if (confirmCreation && !DirectoryExists(path)) {
				if (MessageBox.Show(this, path + Environment.NewLine + Environment.NewLine + "Create this directory?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
					return;
				}
				try {
					ClientContext.Current.Intf.FileSystemCreateDir(path);
				} catch (Exception ex) {
					MessageDisplay.Exception(this, ex);
					return;
				}
			}
			DialogResult = DialogResult.OK;
		}

		private static bool DirectoryExists(string path) {
			// missing: "empty" only when a missing directory counts as empty
			var intf = ClientContext.Current.Intf;
			return !(intf.FileSystemDirectoryIsEmpty(path, true) && !intf.FileSystemDirectoryIsEmpty(path, false));
		}

		/// <summary>
		/// Shows the server's directories, initialPath in the path box.
		/// </summary>
		public static string ShowDialog(IWin32Window owner, string title, bool confirmCreation, string initialPath) {
			using (var dialog = new ServerFolderBrowserDialog(title, confirmCreation, initialPath)) {
				return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.edtPath.Text.Trim() : null;
			}
		}
	}
}
