/*
 * Represents one group in a tree of groups. Each group holds its ordered elements and a link to
 * its parent. Its decoder and skip count are inherited from the parent unless set on the group
 * itself.
 */
using System.Collections.Generic;
using System.Text;

namespace Rebex
{
	/// <summary>
	/// Represents a node of the RTF structure
	/// </summary>
	internal class RtfNode
	{
		private System.Text.Decoder _decoder;
		/// <summary>
		/// -1 means "not set, inherit from parent"; calling SetSkipUnicodeChars(-1) returns the
		/// group to inheriting.
		/// </summary>
		private int _skipUnicodeChars = -1;

		public readonly RtfNode Parent;

		public bool IsFirstLevelNode
		{
			get
			{
				// True for the root and for the root's direct children.
				return (Parent == null) || (Parent.Parent == null);
			}
		}

		public Decoder Decoder
		{
			get
			{
				if (_decoder == null)
				{
					// The parent's decoder is copied on the first read and kept. A later
					// SetDecoder on the parent does not reach a child that has already read it.
					// The root must have a decoder set before any read, since its Parent is null.
					_decoder = Parent.Decoder;
				}
				return _decoder;
			}
		}

		public int SkipUnicodeChars
		{
			get
			{
				if (_skipUnicodeChars == -1)
				{
					// Resolved and cached on the first read, like Decoder, so the root needs a
					// value set first.
					_skipUnicodeChars = Parent.SkipUnicodeChars;
				}
				return _skipUnicodeChars;
			}
		}

		public readonly List<RtfElement> Elements = new List<RtfElement>();

		public void SetDecoder(System.Text.Decoder decoder)
		{
			_decoder = decoder;
		}

		public void SetSkipUnicodeChars(int skipUnicodeChars)
		{
			_skipUnicodeChars = skipUnicodeChars;
		}

		public RtfNode(RtfNode parent)
		{
			this.Parent = parent;
		}
	}
}
