using OtpNet;

/// <summary>
/// The shared secret of a user's multi-factor sign-in (UserInitializeMFA): 20 random bytes (the HMAC-SHA1 key size of
/// RFC 6238) in Base32, as authenticator apps take it from the otpauth address the client shows as a QR code.
/// </summary>
internal static class SecretGenerator
{
	public static string GenerateSecretString()
	{
		return Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
	}
}
