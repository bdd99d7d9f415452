/*
 * Every check throws at the first failure and returns nothing on success, so callers call these
 * only for their effect. Most checks of required strings first go through Required, which
 * separates null from empty, and then through Form, which turns a false result into an
 * ArgumentException. Each OrNull form skips both null and empty and otherwise runs the strict
 * form. Some of these are extension methods on string, and some are plain static methods.
 */
using System;
using System.IO;
using System.Linq;

/// <summary>
/// Checks arguments received from clients and API calls. A missing value throws ArgumentNullException, a number out of
/// range ArgumentOutOfRangeException, a value of the wrong form ArgumentException; each names the parameter.
/// The "OrNull" forms accept null and empty strings and check the form of any other value.
/// </summary>
public static class ArgumentValidator
{
	/// <summary>
	/// Array.IndexOf compares exactly, so lower-case letters such as 'i' are rejected.
	/// </summary>
	private static readonly char[] ProfileTypes = { 'I', 'B', 'E', 'S', 'T' };

	/// <summary>
	/// A whitespace-only value such as " " passes this check, because only null and the empty
	/// string are caught.
	/// </summary>
	private static void Required(string value, string paramName)
	{
		if (value == null)
			throw new ArgumentNullException(paramName);
		if (value.Length == 0)
			throw new ArgumentException("A value is required.", paramName);
	}

	/// <summary>
	/// The message is built from what, so a failed folder check reads "The value is not a valid
	/// folder."
	/// </summary>
	private static void Form(bool valid, string what, string paramName)
	{
		if (!valid)
			throw new ArgumentException("The value is not a valid " + what + ".", paramName);
	}

	/// <summary>
	/// char.IsControl also covers tab, CR and LF, so folders and user names reject them.
	/// </summary>
	private static bool HasControlChars(string value)
	{
		return value.Any(char.IsControl);
	}

	/// <summary>
	/// The length is checked first, and Uri.IsHexDigit accepts both letter cases. Forty characters
	/// hold the 20 bytes of the hash.
	/// </summary>
	private static bool IsHex(string value, int length)
	{
		return value.Length == length && value.All(Uri.IsHexDigit);
	}

	/// <summary>
	/// Only null fails here, so an empty string passes.
	/// </summary>
	public static void Null(object value, string paramName)
	{
		if (value == null)
			throw new ArgumentNullException(paramName);
	}

	public static void String(this string str, string paramName)
	{
		Required(str, paramName);
	}

	public static void StringOrNull(this string str, string paramName)
	{
	}

	public static void FormattedString(this string str, string paramName)
	{
		Required(str, paramName);
		// CR, LF and tab are the only control characters allowed. For example, "a\tb" passes while
		// "a\0b" fails.
		Form(!str.Any(c => char.IsControl(c) && c != '\r' && c != '\n' && c != '\t'), "text", paramName);
	}

	public static void Folder(this string folder, string paramName)
	{
		Required(folder, paramName);
		Form(!HasControlChars(folder), "folder", paramName);
	}

	public static void FolderOrNull(string folder, string paramName)
	{
		if (!string.IsNullOrEmpty(folder))
			Folder(folder, paramName);
	}

	public static void UserName(string userName, string paramName)
	{
		Required(userName, paramName);
		// " bob" fails because trimming changes it, and "a:b" fails because of the colon.
		Form(!HasControlChars(userName) && userName.IndexOf(':') < 0 && userName.Trim() == userName, "user name", paramName);
	}

	public static void UserNameOrNull(this string userName, string paramName)
	{
		if (!string.IsNullOrEmpty(userName))
			UserName(userName, paramName);
	}

	public static void Password(this string password, string paramName)
	{
		// Unlike String, an empty password is accepted.
		if (password == null)
			throw new ArgumentNullException(paramName);
	}

	public static void PasswordOrNull(this string password, string paramName)
	{
	}

	public static void MessageID(string messageID, string paramName)
	{
		Required(messageID, paramName);
		// Any whitespace is rejected, including a plain space.
		Form(!messageID.Any(c => char.IsControl(c) || char.IsWhiteSpace(c)), "message ID", paramName);
	}

	public static void MessageIDOrNull(string messageID, string paramName)
	{
		if (!string.IsNullOrEmpty(messageID))
			MessageID(messageID, paramName);
	}

	/// <summary>
	/// A header hash is the hexadecimal form of a 20-byte hash.
	/// </summary>
	public static void HeaderHash(string headerHash, string paramName)
	{
		Required(headerHash, paramName);
		Form(IsHex(headerHash, 40), "header hash", paramName);
	}

	public static void HeaderHashOrNull(string headerHash, string paramName)
	{
		if (!string.IsNullOrEmpty(headerHash))
			HeaderHash(headerHash, paramName);
	}

	public static void EmailAddress(string emailAddress, string paramName)
	{
		Required(emailAddress, paramName);
		bool valid;
		try
		{
			valid = new System.Net.Mail.MailAddress(emailAddress).Address == emailAddress;
		}
		catch (FormatException)
		{
			valid = false;
		}
		Form(valid, "email address", paramName);
	}

	public static void EmailAddressOrNull(string emailAddress, string paramName)
	{
		if (!string.IsNullOrEmpty(emailAddress))
			EmailAddress(emailAddress, paramName);
	}

	public static void EnumValue<T>(T value, string paramName) where T : struct
	{
		// A combination of flag values is rejected unless it has its own named member.
		if (!Enum.IsDefined(typeof(T), value))
			throw new ArgumentOutOfRangeException(paramName);
	}

	/// <summary>
	/// Profile types: import 'I', batch import 'B', export 'E', and 'S', 'T'.
	/// </summary>
	public static void ProfileType(char type, string paramName)
	{
		if (Array.IndexOf(ProfileTypes, type) < 0)
			throw new ArgumentOutOfRangeException(paramName);
	}

	public static void CloudInstanceID(string instanceID, string paramName)
	{
		Required(instanceID, paramName);
		// The c < 128 test restricts letters and digits to ASCII, so "é" fails.
		Form(instanceID.All(c => (c < 128 && char.IsLetterOrDigit(c)) || c == '-' || c == '_'), "instance ID", paramName);
	}

	public static void CloudInstanceIDOrNull(string instanceID, string paramName)
	{
		if (!string.IsNullOrEmpty(instanceID))
			CloudInstanceID(instanceID, paramName);
	}

	public static void CloudServerName(string serverName, string paramName)
	{
		Required(serverName, paramName);
		// CheckHostName also accepts IPv4 and IPv6 literals. It returns Unknown for values such as
		// "a b".
		Form(Uri.CheckHostName(serverName) != UriHostNameType.Unknown, "server name", paramName);
	}

	public static void CloudServerNameOrNull(string serverName, string paramName)
	{
		if (!string.IsNullOrEmpty(serverName))
			CloudServerName(serverName, paramName);
	}

	public static void PositiveIntegerOrZero(long value, string paramName)
	{
		if (value < 0)
			throw new ArgumentOutOfRangeException(paramName);
	}

	public static void PositiveNonZeroInteger(long value, string paramName)
	{
		if (value <= 0)
			throw new ArgumentOutOfRangeException(paramName);
	}

	public static void AbsolutePath(string path, string paramName)
	{
		AbsoluteOrRelativePath(path, paramName);
		// Running the path check first makes a null value raise ArgumentNullException before
		// IsPathRooted is called.
		Form(Path.IsPathRooted(path), "absolute path", paramName);
	}

	public static void AbsolutePathOrNull(string path, string paramName)
	{
		if (!string.IsNullOrEmpty(path))
			AbsolutePath(path, paramName);
	}

	public static void AbsoluteOrRelativePath(string path, string paramName)
	{
		Required(path, paramName);
		Form(path.IndexOfAny(Path.GetInvalidPathChars()) < 0, "path", paramName);
	}

	public static void AbsoluteOrRelativePathOrNull(string path, string paramName)
	{
		if (!string.IsNullOrEmpty(path))
			AbsoluteOrRelativePath(path, paramName);
	}

	public static void Guid(string value, string paramName)
	{
		Required(value, paramName);
		// TryParse accepts several GUID layouts, with or without braces and hyphens.
		Form(System.Guid.TryParse(value, out _), "GUID", paramName);
	}

	public static void CertificateThumbprint(string thumbprint, string paramName)
	{
		Required(thumbprint, paramName);
		Form(IsHex(thumbprint, 40), "certificate thumbprint", paramName);
	}

	public static void Base64String(string value, string paramName)
	{
		Required(value, paramName);
		bool valid;
		try
		{
			// The decoded bytes are thrown away; only whether the value parses matters.
			Convert.FromBase64String(value);
			valid = true;
		}
		catch (FormatException)
		{
			valid = false;
		}
		Form(valid, "Base64 string", paramName);
	}
}
