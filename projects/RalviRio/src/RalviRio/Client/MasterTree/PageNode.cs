using System.Collections.Generic;

namespace RalviRio.Client.MasterTree
{
	/// <summary>
	/// A node of the main window's tree: its text, image, what it opens (a page type, a PageInfo, a search folder key,
	/// or nothing for a folder node) and its child nodes.
	/// </summary>
	public sealed class PageNode : ITreeNodeInfo
	{
		public PageNode(string text, string imageKey, object underlyingObject)
			: this(text, imageKey, underlyingObject, null)
		{
		}

		public PageNode(string text, string imageKey, object underlyingObject, IEnumerable<ITreeNodeInfo> children)
		{
			Text = text;
			ImageKey = imageKey;
			UnderlyingObject = underlyingObject;
			Children = children == null ? new List<ITreeNodeInfo>() : new List<ITreeNodeInfo>(children);
		}

		public string Text { get; }

		public string ImageKey { get; }

		public object UnderlyingObject { get; }

		public List<ITreeNodeInfo> Children { get; }

		public bool HasChildren => Children.Count > 0;

		public bool ChildrenLoaded => true;

		IEnumerable<ITreeNodeInfo> ITreeNodeInfo.Children => Children;
	}
}
