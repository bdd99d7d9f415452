/*
 * Holds one token of a parsed group: either a nested group, reached through Child, or a non-group
 * token whose text is in Value.
 */
using System;

namespace Rebex
{
	/// <summary>
	/// Represents a token in the RTF structure.
	/// </summary>
	internal class RtfElement
	{
		public readonly RtfNode Child;

		public ElementType EType;
		public string Value;

		public RtfElement(RtfNode child)
		{
			EType = ElementType.Group;
			Child = child;
		}

		public RtfElement(ElementType type, string value)
		{
			// Rejecting Group here ensures that every Group element is made by the other
			// constructor and so has a Child node.
			if (type == ElementType.Group)
			{
				throw new ArgumentException("Invalid type.", "type");
			}

			EType = type;
			Value = value;
		}
	}
}
