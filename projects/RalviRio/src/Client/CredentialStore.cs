using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

/// <summary>
/// Values the client keeps for the user (Enterprise: the current user's registry) or for the machine
/// (LocalMachine: readable by this user only, kept apart from roaming settings); secret values are protected
/// with the Windows data protection of the current user.
/// </summary>
internal sealed class CredentialStore
{
    public enum LicenseEdition
    {
        Enterprise,
        LocalMachine,
    }

    public const string ClientLoginUsernameKey = "LoginUsername";
    public const string ClientLoginPasswordKey = "LoginPassword";
    public const string ClientLoginAuthenticationKey = "LoginAuthentication";
    public const string ClientLoginTrustedDeviceTokenKey = "LoginTrustedDeviceToken";
    public const string MUAImapDefaultUsernameKey = "MUAImapDefaultUsername";
    public const string MUAImapDefaultPasswordKey = "MUAImapDefaultPassword";
    public const string CmdLineKey = "CmdLine";

    private const string BaseKeyPath = @"Software\zaldatix\RalviRio\Client";
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("RalviRio.CredentialStore");

    private readonly string _keyPath;

    public CredentialStore(LicenseEdition edition)
    {
        _keyPath = edition == LicenseEdition.LocalMachine ? BaseKeyPath + @"\Machine\" + Environment.MachineName : BaseKeyPath;
    }

    /// <summary>
    /// The value stored under the name (null when none); a protected value is decrypted for the current user.
    /// Setting null deletes the value.
    /// </summary>
    public string this[string name, bool isProtected]
    {
        get
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_keyPath))
            {
                string value = key?.GetValue(name) as string;
                if (value == null || !isProtected)
                {
                    return value;
                }

                try
                {
                    return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), Entropy, DataProtectionScope.CurrentUser));
                }
                catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
                {
                    return null;
                }
            }
        }

        set
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_keyPath))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else if (isProtected)
                {
                    key.SetValue(name, Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), Entropy, DataProtectionScope.CurrentUser)));
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }
    }
}
