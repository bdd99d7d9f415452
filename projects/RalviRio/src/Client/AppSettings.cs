using Microsoft.Win32;

/// <summary>
/// Settings the client keeps for the user between runs (the last backup target …), as string values under the user's
/// client key in the registry.
/// </summary>
internal sealed class AppSettings
{
    private const string KeyPath = @"Software\zaldatix\RalviRio\Client";

    public const string LastHomeBackupTargetName = "LastHomeBackupTarget";

    public static readonly AppSettings Instance = new AppSettings();

    private AppSettings()
    {
    }

    public string Get(string name)
    {
        using (var values = new RegistryValues(Registry.CurrentUser, KeyPath))
        {
            return values[name];
        }
    }

    public void Set(string name, string value)
    {
        using (var values = new RegistryValues(Registry.CurrentUser, KeyPath))
        {
            values[name] = value;
        }
    }
}
