/// <summary>
/// A batch profile that finds its users at the source.
/// </summary>
internal interface IBatchUserSource
{
}
