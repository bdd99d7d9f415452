// What TagPolicy.LookupAttribute gives HtmlSanitizer for an attribute: how its value is to be treated (style, image, hyperlink).
internal enum TextRunKind
{
    Unspecified,
    Style,
    Image,
    Hyperlink
}
