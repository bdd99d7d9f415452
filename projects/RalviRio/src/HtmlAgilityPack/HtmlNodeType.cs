/*
 * Internal kinds of HTML nodes: document, element, comment and text.
 */
namespace HtmlAgilityPack;

internal enum HtmlNodeType
{
    Document,
    Element,
    Comment,
    Text
}
#nullable restore
