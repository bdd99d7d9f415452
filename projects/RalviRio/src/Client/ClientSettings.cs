using Microsoft.Win32;

/// <summary>
/// The client's settings an administrator puts in the machine's registry (Software\zaldatix\RalviRio\Client):
/// they take precedence over the command line. A value not set is null.
/// </summary>
internal sealed class ClientSettings
{
    private const string KeyPath = @"Software\zaldatix\RalviRio\Client";

    /// <summary>
    /// The server to connect to.
    /// </summary>
    public string ServerName { get; private set; }

    /// <summary>
    /// The language of the user interface, or "(System)" for the system's.
    /// </summary>
    public string Language { get; private set; }

    /// <summary>
    /// Whether the password is remembered.
    /// </summary>
    public bool? RememberPassword { get; private set; }

    /// <summary>
    /// How the client signs in (Standard unless Windows is set).
    /// </summary>
    public ServiceMode Auth { get; private set; }

    public static ClientSettings CreateFromRegistry()
    {
        var settings = new ClientSettings { Auth = ServiceMode.Standard };
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath))
        {
            if (key != null)
            {
                settings.ServerName = TextNormalizer.Normalize(key.GetValue("ServerName") as string);
                settings.Language = TextNormalizer.Normalize(key.GetValue("Language") as string);
                int? remember = TextNormalizer.ToInt32(key.GetValue("RememberPassword")?.ToString());
                settings.RememberPassword = remember.HasValue ? remember.Value != 0 : (bool?)null;
                if (TextNormalizer.ToInt32(key.GetValue("Authentication")?.ToString()) == (int)ServiceMode.Windows)
                {
                    settings.Auth = ServiceMode.Windows;
                }
            }
        }

        return settings;
    }
}
