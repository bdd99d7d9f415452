/// <summary>
/// A window or page that names the help topic about it.
/// </summary>
internal interface IHelpTopicProvider
{
    string GetHelpTopicId();
}
