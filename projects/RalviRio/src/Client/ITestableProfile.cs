/// <summary>
/// A profile whose settings can be tested before saving.
/// </summary>
internal interface ITestableProfile
{
}
