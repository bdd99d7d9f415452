/// <summary>
/// Result of a token request that may need a second authentication factor.
/// </summary>
internal sealed class MfaTokenResult
{
    /// <summary>
    /// Token data that was obtained.
    /// </summary>
    public TokenInformation TokenInformation { get; }
    /// <summary>
    /// Whether an MFA code has to be entered.
    /// </summary>
    public bool MFACodeRequired { get; }
    /// <summary>
    /// MFA secret.
    /// </summary>
    public string MFASecret { get; }
    /// <summary>
    /// Image of the MFA secret.
    /// </summary>
    public string MFASecretImage { get; }

    public MfaTokenResult(TokenInformation tokenInformation, bool mfaCodeRequired, string mfaSecret, string mfaSecretImage)
    {
        TokenInformation = tokenInformation;
        MFACodeRequired = mfaCodeRequired;
        MFASecret = mfaSecret;
        MFASecretImage = mfaSecretImage;
    }
}
