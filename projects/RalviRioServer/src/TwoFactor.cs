using System;
using OtpNet;

/// <summary>
/// The codes of a user's multi-factor sign-in (UserProcessMfaCode).
/// </summary>
internal static class TwoFactor
{
	/// <summary>
	/// RFC 6238 time-based one-time passwords as authenticator apps make them: HMAC-SHA1 over the Base32 secret, six
	/// digits, a new code every 30 seconds.
	/// </summary>
	internal static class TimeBasedOneTimePassword
	{
		/// <summary>
		/// Whether the code is the secret's code now or of up to <paramref name="window"/> time steps before or after
		/// (the clocks of phone and server may differ a little).
		/// </summary>
		public static bool IsValid(string secret, string code, int window)
		{
			if (string.IsNullOrEmpty(secret) || string.IsNullOrEmpty(code))
			{
				return false;
			}

			var totp = new Totp(Base32Encoding.ToBytes(secret));
			return totp.VerifyTotp(DateTime.UtcNow, code.Trim(), out _, new VerificationWindow(window, window));
		}
	}
}
