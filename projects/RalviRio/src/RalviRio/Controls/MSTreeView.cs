using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's tree view: loads ITreeNodeInfo trees (children on first expansion), finds nodes by the path of
	/// their texts and tells when the user activates a node.
	/// </summary>
	public class MSTreeView : TreeView {

		/// <summary>
		/// The node the user activated.
		/// </summary>
		public class TreeNodeActivateEventArgs : EventArgs {

			public TreeNodeActivateEventArgs(TreeNode node) {
				Node = node;
			}

			public TreeNode Node { get; }
		}

		private const string PlaceholderKey = "\u0001";

		public event EventHandler<TreeNodeActivateEventArgs> NodeActivate;

		/// <summary>
		/// The look of the client's master tree: no lines, full row selection.
		/// </summary>
		public void SetMasterTreeStyle() {
			ShowLines = false;
			FullRowSelect = true;
			HideSelection = false;
			ItemHeight = Math.Max(ItemHeight, 20);
		}

		/// <summary>
		/// Replaces the nodes by the tree of the node infos.
		/// </summary>
		public void Load(IEnumerable<ITreeNodeInfo> nodeInfos) {
			BeginUpdate();
			try {
				Nodes.Clear();
				AddNodes(Nodes, nodeInfos);
			} finally {
				EndUpdate();
			}
		}

		private static void AddNodes(TreeNodeCollection nodes, IEnumerable<ITreeNodeInfo> nodeInfos) {
			foreach (var info in nodeInfos) {
				var node = new TreeNode(info.Text) { Tag = info, ImageKey = info.ImageKey, SelectedImageKey = info.ImageKey };
				if (info.ChildrenLoaded) {
					AddNodes(node.Nodes, info.Children);
				} else if (info.HasChildren) {
					node.Nodes.Add(PlaceholderKey, string.Empty);
				}
				nodes.Add(node);
			}
		}

		protected override void OnBeforeExpand(TreeViewCancelEventArgs e) {
			if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Name == PlaceholderKey && e.Node.Tag is ITreeNodeInfo info) {
				e.Node.Nodes.Clear();
				AddNodes(e.Node.Nodes, info.Children);
			}
			base.OnBeforeExpand(e);
		}

		/// <summary>
		/// The texts of the node and its parents, from the root.
		/// </summary>
		public static string[] GetNodePath(TreeNode node) {
			var path = new List<string>();
			for (; node != null; node = node.Parent) {
				path.Insert(0, node.Text);
			}
			return path.ToArray();
		}

		/// <summary>
		/// The node at the path of texts, loading children on the way; null when there is none.
		/// </summary>
		public TreeNode FindNodeByPath(string[] path) {
			if (path == null || path.Length == 0) {
				return null;
			}
			TreeNodeCollection nodes = Nodes;
			TreeNode found = null;
			foreach (var text in path) {
				found = null;
				foreach (TreeNode node in nodes) {
					if (node.Text == text) {
						found = node;
						break;
					}
				}
				if (found == null) {
					return null;
				}
				if (found.Nodes.Count == 1 && found.Nodes[0].Name == PlaceholderKey && found.Tag is ITreeNodeInfo info) {
					found.Nodes.Clear();
					AddNodes(found.Nodes, info.Children);
				}
				nodes = found.Nodes;
			}
			return found;
		}

		protected override void OnAfterSelect(TreeViewEventArgs e) {
			base.OnAfterSelect(e);
			if (e.Action != TreeViewAction.Unknown && e.Node != null) {
				NodeActivate?.Invoke(this, new TreeNodeActivateEventArgs(e.Node));
			}
		}
	}
}
