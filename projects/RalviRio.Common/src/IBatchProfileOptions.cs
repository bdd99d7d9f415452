/// <summary>
/// A batch profile with options of its own.
/// </summary>
internal interface IBatchProfileOptions
{
}
