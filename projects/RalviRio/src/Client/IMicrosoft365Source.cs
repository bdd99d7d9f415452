/// <summary>
/// A profile whose source is Microsoft 365.
/// </summary>
internal interface IMicrosoft365Source
{
}
