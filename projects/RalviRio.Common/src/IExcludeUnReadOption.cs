/// <summary>
/// A profile that can leave unread messages out.
/// </summary>
internal interface IExcludeUnReadOption
{
    bool ExcludeUnReadSupported { get; }
}
