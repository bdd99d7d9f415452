/// <summary>
/// A single settable integer timeout option.
/// </summary>
internal interface ITimeoutOptions
{
    int Timeout { get; set; }
}
