// moved from projects/RalviRio/src/azp.cs (HtmlSanitizer/TagPolicy, now in Common)
internal enum TextRunKind
{
    Unspecified,
    Style,
    Image,
    Hyperlink
}
