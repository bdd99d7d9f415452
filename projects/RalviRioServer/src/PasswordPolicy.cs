using System;
using System.Linq;

/// <summary>
/// The rules a new password must meet where the password policy is on: at least MinimumLength characters, and not
/// simple: three of lower-case letters, upper-case letters, digits and other characters, and not the user name.
/// </summary>
internal static class PasswordPolicy
{
	public const int MinimumLength = 8;

	[Flags]
	public enum PasswordCheckResult
	{
		None = 0,
		TooShort = 1,
		TooSimple = 2
	}

	public static PasswordCheckResult CheckPassword(string password, string userName)
	{
		PasswordCheckResult result = PasswordCheckResult.None;
		password = password ?? string.Empty;

		if (password.Length < MinimumLength)
			result |= PasswordCheckResult.TooShort;

		int characterClasses =
			(password.Any(char.IsLower) ? 1 : 0) +
			(password.Any(char.IsUpper) ? 1 : 0) +
			(password.Any(char.IsDigit) ? 1 : 0) +
			(password.Any(c => !char.IsLetterOrDigit(c)) ? 1 : 0);
		if (characterClasses < 3 || (!string.IsNullOrEmpty(userName) && password.IndexOf(userName, StringComparison.OrdinalIgnoreCase) >= 0))
			result |= PasswordCheckResult.TooSimple;

		return result;
	}
}
