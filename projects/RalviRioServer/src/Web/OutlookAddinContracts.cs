using System;

// The JSON the Outlook add-in posts to its authentication handler and gets back (Newtonsoft.Json, property names as
// they stand; JsonHelper reads them without regard to case).

/// <summary>The add-in's log-in: credentials, cultures and the trusted-device token it may hold.</summary>
internal sealed class LoginRequest
{
	public string Username { get; set; }

	public string Password { get; set; }

	public string TrustedDeviceToken { get; set; }

	public string Culture { get; set; }

	public string UiCulture { get; set; }
}

/// <summary>The session opened, and whether a second-factor code must unlock it (with the secret to enrol).</summary>
internal sealed class LoginResponse
{
	public string SessionID { get; set; }

	public bool MfaCodeRequired { get; set; }

	public string MFASecret { get; set; }
}

/// <summary>The second-factor code for a session, and whether the device is to be trusted from now on.</summary>
internal sealed class MfaUnlockRequest
{
	public string SessionId { get; set; }

	public string MfaCode { get; set; }

	public bool RequestTrustedDeviceToken { get; set; }
}

/// <summary>Whether the code unlocked the session, and the trusted-device token when one was asked for.</summary>
internal sealed class MfaUnlockResponse
{
	public bool Success { get; set; }

	public string TrustedDeviceToken { get; set; }
}

/// <summary>
/// An older add-in, which can't enter a second-factor code, signed in as a user who needs one: it must be upgraded.
/// </summary>
internal sealed class OutlookAddinUpgradeRequiredMfaException : Exception
{
	public OutlookAddinUpgradeRequiredMfaException(string message)
		: base(message)
	{
	}
}
