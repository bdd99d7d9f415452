// moved from 002_RalviRio/src/azp.cs (HtmlSanitizer/TagPolicy, now in Common)
internal enum TextRunKind
{
    Unspecified,
    Style,
    Image,
    Hyperlink
}
