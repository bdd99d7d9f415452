using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web;

/// <summary>
/// Protects the links web access hands out through its "derefer" redirect (links in archived messages, the help
/// pages): a link is registered with a token (an HMAC of the URL under a key of this process), and the redirect
/// follows only registered URLs with their token, so the server is no open redirector. Message links stay valid
/// for a day after they were last registered; whitelisted links (the help pages) as long as the process runs.
/// </summary>
internal sealed class UrlValidator : IDisposable
{
	private static readonly TimeSpan Lifetime = TimeSpan.FromDays(1);
	private static readonly object InstanceLock = new object();
	private static UrlValidator _instance;

	private readonly object _lock = new object();
	private readonly Dictionary<string, DateTime?> _registered = new Dictionary<string, DateTime?>(StringComparer.Ordinal);
	private HMACSHA256 _hmac;

	private UrlValidator()
	{
		byte[] key = new byte[32];
		using (RandomNumberGenerator random = RandomNumberGenerator.Create())
		{
			random.GetBytes(key);
		}
		_hmac = new HMACSHA256(key);
	}

	public static UrlValidator Instance
	{
		get
		{
			lock (InstanceLock)
			{
				if (_instance == null)
				{
					_instance = new UrlValidator();
				}
				return _instance;
			}
		}
	}

	public static void CleanupInstance()
	{
		lock (InstanceLock)
		{
			DisposeHelper.DisposeAndNull(ref _instance);
		}
	}

	/// <summary>
	/// Registers the URL and gives the query string ("?url=…&amp;token=…") of its redirect.
	/// </summary>
	public string ProtectAndRegisterUrl(string url)
	{
		return Register(url, DateTime.UtcNow + Lifetime);
	}

	public string ProtectAndRegisterWhitelistedUrl(string url)
	{
		return Register(url, null);
	}

	public bool IsUrlValid(string token, string url)
	{
		if (token == null || url == null)
		{
			return false;
		}
		lock (_lock)
		{
			DateTime? expiresUtc;
			if (!_registered.TryGetValue(url, out expiresUtc))
			{
				return false;
			}
			if (expiresUtc.HasValue && expiresUtc.Value < DateTime.UtcNow)
			{
				_registered.Remove(url);
				return false;
			}
			return string.Equals(CreateToken(url), token, StringComparison.Ordinal);
		}
	}

	private string Register(string url, DateTime? expiresUtc)
	{
		if (url == null)
		{
			throw new ArgumentNullException(nameof(url));
		}
		string token;
		lock (_lock)
		{
			DateTime? current;
			if (!_registered.TryGetValue(url, out current) || current.HasValue)
			{
				_registered[url] = expiresUtc;
			}
			token = CreateToken(url);
		}
		return "?url=" + HttpUtility.UrlEncode(url) + "&token=" + token;
	}

	private string CreateToken(string url)
	{
		return ByteArrayUtility.ToString(_hmac.ComputeHash(Encoding.UTF8.GetBytes(url)));
	}

	public void Dispose()
	{
		lock (_lock)
		{
			_registered.Clear();
			DisposeHelper.DisposeAndNull(ref _hmac);
		}
	}
}
