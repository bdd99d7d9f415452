using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Rebex.Net;
using RalviRio.Common.Types;

/// <summary>
/// Hashes (PBKDF2 password hashes, SHA-1 hex), message ID and header hash normal forms, the mail protocols' security
/// and default ports, and other small rules of the archive.
/// </summary>
public static class PasswordHasher
{
	private const int SaltLength = 16;
	private const int HashLength = 32;
	private const int Iterations = 10000;

	/// <summary>
	/// A salted PBKDF2 hash of the text: "iterations:salt:hash" (Base64 parts).
	/// </summary>
	public static string GetPBKDF2SaltedHash(string data)
	{
		byte[] salt = CryptoSettings.GetRandomBytes(SaltLength);
		using (var pbkdf2 = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(data), salt, Iterations))
		{
			return Iterations + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(pbkdf2.GetBytes(HashLength));
		}
	}

	/// <summary>
	/// True where the hash (from GetPBKDF2SaltedHash) is the hash of the text.
	/// </summary>
	public static bool IsPBKDF2HashOf(string hash, string data)
	{
		if (hash == null || data == null)
			return false;
		string[] parts = hash.Split(':');
		int iterations;
		if (parts.Length != 3 || !int.TryParse(parts[0], out iterations) || iterations <= 0)
			return false;
		byte[] salt, expected;
		try
		{
			salt = Convert.FromBase64String(parts[1]);
			expected = Convert.FromBase64String(parts[2]);
		}
		catch (FormatException)
		{
			return false;
		}
		using (var pbkdf2 = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(data), salt, iterations))
		{
			byte[] actual = pbkdf2.GetBytes(expected.Length);
			int diff = 0;
			for (int i = 0; i < expected.Length; i++)
				diff |= actual[i] ^ expected[i];
			return diff == 0;
		}
	}

	public static string GetSHA1HashHex(byte[] data)
	{
		using (var sha1 = SHA1.Create())
		{
			return string.Concat(sha1.ComputeHash(data).Select(b => b.ToString("x2")));
		}
	}

	/// <summary>
	/// File name (without extension) of a search index.
	/// </summary>
	public static string CreateIndexName(long searchIndexID)
	{
		return "index" + searchIndexID.ToString("D8", System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The normal form of a message ID: trimmed, without angle brackets, in lowercase.
	/// </summary>
	public static string NormalizeMessageID(string messageID)
	{
		if (messageID == null)
			return null;
		string s = messageID.Trim();
		if (s.StartsWith("<", StringComparison.Ordinal) && s.EndsWith(">", StringComparison.Ordinal) && s.Length >= 2)
			s = s.Substring(1, s.Length - 2).Trim();
		return s.ToLowerInvariant();
	}

	public static void RequireMessageIDNormalized(string messageID)
	{
		if (messageID != null && messageID != NormalizeMessageID(messageID))
			throw new ArgumentException("The message ID is not normalized.", nameof(messageID));
	}

	/// <summary>
	/// A normalized header hash is the lowercase hexadecimal form of a 20-byte hash.
	/// </summary>
	public static void RequireHeaderHashNormalized(string headerHash)
	{
		if (headerHash != null && !(headerHash.Length == 40 && headerHash.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'))))
			throw new ArgumentException("The header hash is not normalized.", nameof(headerHash));
	}

	/// <summary>
	/// A search query that is one message ID ("&lt;id@host&gt;"); messageID is its normal form.
	/// </summary>
	public static bool IsValidMessageIdSearch(string query, out string messageID)
	{
		messageID = null;
		string s = query?.Trim();
		if (s == null || !Regex.IsMatch(s, @"^<[^<>\s]+@[^<>\s]+>$"))
			return false;
		messageID = NormalizeMessageID(s);
		return true;
	}

	/// <summary>
	/// Reads a message's "gid:mid" identifier; throws ArgumentException where it is not one.
	/// </summary>
	public static void InternalParseMessageId(string id, out int gid, out long mid)
	{
		string[] parts = (id ?? string.Empty).Split(':');
		if (parts.Length != 2 || !int.TryParse(parts[0], out gid) || !long.TryParse(parts[1], out mid))
			throw new ArgumentException("Invalid message identifier: " + id, nameof(id));
	}

	/// <summary>
	/// The TLS use of a protocol name: "…-SSL" and HTTPS implicit, "…-TLS" explicit (STARTTLS), else none.
	/// </summary>
	public static SslMode GetSslModeFromProtocol(string protocol)
	{
		string p = (protocol ?? string.Empty).Trim().ToUpperInvariant();
		if (p.EndsWith("-SSL", StringComparison.Ordinal) || p == "HTTPS")
			return SslMode.Implicit;
		if (p.EndsWith("-TLS", StringComparison.Ordinal))
			return SslMode.Explicit;
		return SslMode.None;
	}

	public static bool IsSecureProtocol(string protocol)
	{
		return GetSslModeFromProtocol(protocol) != SslMode.None;
	}

	public static int GetDefaultPortFromProtocol(string protocol)
	{
		switch ((protocol ?? string.Empty).Trim().ToUpperInvariant())
		{
			case "IMAP":
			case "IMAP-TLS":
				return 143;
			case "IMAP-SSL":
				return 993;
			case "POP3":
			case "POP3-TLS":
				return 110;
			case "POP3-SSL":
				return 995;
			case "SMTP":
				return 25;
			case "SMTP-TLS":
				return 587;
			case "SMTP-SSL":
				return 465;
			case "HTTPS":
				return 443;
			default:
				return 80;
		}
	}

	/// <summary>
	/// The service provider edition's own accounts (names beginning with '$', e.g. $archiveadmin).
	/// </summary>
	public static bool IsCloudSpecialUser(ProductType productType, string userName)
	{
		return productType == ProductType.ServiceProviderEdition && userName != null && userName.StartsWith("$", StringComparison.Ordinal);
	}

	/// <summary>
	/// The bytes of a "-----BEGIN name-----" … "-----END name-----" Base64 block in the text, or null where there is none.
	/// </summary>
	public static byte[] FromBase64Block(string name, string text)
	{
		if (text == null)
			return null;
		Match m = Regex.Match(text, "-----BEGIN " + Regex.Escape(name) + "-----(.*?)-----END " + Regex.Escape(name) + "-----", RegexOptions.Singleline);
		if (!m.Success)
			return null;
		try
		{
			return Convert.FromBase64String(Regex.Replace(m.Groups[1].Value, @"\s", string.Empty));
		}
		catch (FormatException)
		{
			return null;
		}
	}
}

/// <summary>
/// Random bytes for keys, salts and tokens, and the settings of the encrypted file streams.
/// </summary>
public static class CryptoSettings
{
	/// <summary>
	/// The layout of the encrypted files written through XtsStream (4 KiB sectors).
	/// </summary>
	public static readonly XtsStreamSettings XtsStreamDefaultSettings = new XtsStreamSettings(4096);

	public static byte[] GetRandomBytes(int length)
	{
		return RalviRio.Common.Util.CryptoUtil.GetRandomBytes(length);
	}
}
