/// <summary>
/// Media type strings; Stream lists two types, comma-separated, as an Accept header does.
/// </summary>
internal static class MediaTypes
{
    public const string Json = "application/json";
    public const string Stream = "application/octet-stream,application/json";
}
