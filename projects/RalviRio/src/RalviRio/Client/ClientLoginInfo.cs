namespace RalviRio.Client;

/// <summary>
/// A class to read and store the login information of the client application.
/// </summary>
public static class ClientLoginInfo
{
    private static readonly CredentialStore locker = new(CredentialStore.LicenseEdition.Enterprise);
    private static readonly CredentialStore localLocker = new CredentialStore(CredentialStore.LicenseEdition.LocalMachine);

    /// <summary>
    /// Reads the login information from the stored state.
    /// </summary>
    /// <param name="userName">The user name.</param>
    /// <param name="password">The password.</param>
    /// <param name="trustedDeviceToken">The trusted device token.</param>
    public static void Read(out string? userName, out string? password, out string? trustedDeviceToken)
    {
        userName = TextNormalizer.Normalize(locker[CredentialStore.ClientLoginUsernameKey, true]);
        password = locker[CredentialStore.ClientLoginPasswordKey, true];
        trustedDeviceToken = localLocker[CredentialStore.ClientLoginTrustedDeviceTokenKey, true];
    }

    /// <summary>
    /// Writes the login information to the stored state.
    /// </summary>
    /// <param name="userName">The user name.</param>
    /// <param name="password">The password.</param>
    /// <param name="trustedDeviceToken">The trusted device token.</param>
    public static void Write(string? userName, string? password, string? trustedDeviceToken)
    {
        locker[CredentialStore.ClientLoginAuthenticationKey, true] = null;
        locker[CredentialStore.ClientLoginUsernameKey, true] = userName;
        locker[CredentialStore.ClientLoginPasswordKey, true] = password;
        localLocker[CredentialStore.ClientLoginTrustedDeviceTokenKey, true] = trustedDeviceToken;
    }

    /// <summary>
    /// Clears the password from the stored state.
    /// </summary>
    public static void ClearPasswordAndTrustedDeviceToken()
    {
        locker[CredentialStore.ClientLoginPasswordKey, true] = null;
        localLocker[CredentialStore.ClientLoginTrustedDeviceTokenKey, true] = null;
    }

    /// <summary>
    /// Gets whether a password or trustedDeviceToken is stored in the registry.
    /// </summary>
    public static bool PasswordOrTrustedDeviceTokenStored => locker[CredentialStore.ClientLoginPasswordKey, true] != null || localLocker[CredentialStore.ClientLoginTrustedDeviceTokenKey, true] != null;
}
