/*
 * HTML node kinds: Document, Element, Comment and Text, numbered 0 to 3.
 */
namespace HtmlAgilityPack
{
	internal enum HtmlNodeType
	{
		Document = 0,
		Element = 1,
		Comment = 2,
		Text = 3,
	}
}
