// Stands in for the token kinds of the Rebex library's RTF reader (Rebex.ElementType), which the in-tree
// RtfElement/RtfNode use: a nested group, a control word, or plain text.
namespace Rebex
{
	internal enum ElementType
	{
		Group = 0,
		ControlWord = 1,
		Text = 2,
	}
}
