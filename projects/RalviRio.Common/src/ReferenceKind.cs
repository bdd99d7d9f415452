/// <summary>
/// Kinds of document reference; Unspecified is the zero default.
/// </summary>
internal enum ReferenceKind
{
    Unspecified = 0,
    Style = 1,
    Image = 2,
    Hyperlink = 3
}
