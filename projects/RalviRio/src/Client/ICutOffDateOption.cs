/// <summary>
/// A profile that can leave messages older (or newer) than a cut-off date out.
/// </summary>
internal interface ICutOffDateOption
{
}
