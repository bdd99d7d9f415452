/// <summary>
/// A profile with a connection timeout.
/// </summary>
internal interface ITimeoutOption
{
}
