// Stands in for the SASL helpers of the Rebex library (Rebex.Security.Cryptography: CryptMD5Cram for CRAM-MD5,
// CryptMD5Digest for DIGEST-MD5 per RFC 2831, CryptoHelper) that the in-tree IMAP client logs in with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Rebex.Security.Cryptography
{
	internal static class CryptoHelper
	{
		/// <summary>True when Windows is set to allow only FIPS-approved algorithms.</summary>
		public static bool UseFipsAlgorithmsOnly
		{
			get
			{
				try
				{
					return CryptoConfig.AllowOnlyFipsAlgorithms;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
	}

	/// <summary>HMAC-MD5 keyed with the password (CRAM-MD5).</summary>
	internal class CryptMD5Cram : HMACMD5
	{
		public CryptMD5Cram(byte[] key) : base(key)
		{
		}
	}

	/// <summary>The client side of a DIGEST-MD5 exchange (RFC 2831).</summary>
	internal class CryptMD5Digest
	{
		private readonly Dictionary<string, string> _challenge;
		private readonly string _service;
		private string _expectedRspAuth;

		/// <param name="challenge">The server's base64 challenge.</param>
		/// <param name="service">The service name of the digest-uri ("imap", "smtp", …).</param>
		public CryptMD5Digest(string challenge, string service)
		{
			_challenge = Parse(Encoding.UTF8.GetString(Convert.FromBase64String(challenge ?? "")));
			_service = service;
		}

		private static Dictionary<string, string> Parse(string text)
		{
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			int i = 0;
			while (i < text.Length)
			{
				while (i < text.Length && (text[i] == ',' || char.IsWhiteSpace(text[i])))
					i++;
				int eq = text.IndexOf('=', i);
				if (eq < 0)
					break;
				string name = text.Substring(i, eq - i).Trim();
				i = eq + 1;
				StringBuilder value = new StringBuilder();
				if (i < text.Length && text[i] == '"')
				{
					i++;
					while (i < text.Length && text[i] != '"')
					{
						if (text[i] == '\\' && i + 1 < text.Length)
							i++;
						value.Append(text[i]);
						i++;
					}
					i++;
				}
				else
				{
					while (i < text.Length && text[i] != ',')
						value.Append(text[i++]);
				}
				if (!values.ContainsKey(name))
					values[name] = value.ToString().Trim();
			}
			return values;
		}

		private static string Hex(byte[] data)
		{
			return BitConverter.ToString(data).Replace("-", "").ToLower(CultureInfo.InvariantCulture);
		}

		private static byte[] Md5(byte[] data)
		{
			using (MD5 md5 = MD5.Create())
				return md5.ComputeHash(data);
		}

		private static byte[] Concat(params byte[][] parts)
		{
			List<byte> all = new List<byte>();
			foreach (byte[] p in parts)
				all.AddRange(p);
			return all.ToArray();
		}

		/// <summary>Gives the base64 response to the challenge.</summary>
		public string DigestMD5(string userName, string password)
		{
			string realm;
			_challenge.TryGetValue("realm", out realm);
			realm = realm ?? "";
			string nonce;
			if (!_challenge.TryGetValue("nonce", out nonce))
				throw new CryptographicException("The DIGEST-MD5 challenge has no nonce.");
			string host;
			host = realm.Length > 0 ? realm : "localhost";
			byte[] cnonceBytes = new byte[16];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(cnonceBytes);
			string cnonce = Convert.ToBase64String(cnonceBytes);
			string nc = "00000001";
			string qop = "auth";
			string digestUri = _service + "/" + host;
			Encoding enc = Encoding.UTF8;

			byte[] a1 = Concat(Md5(enc.GetBytes(userName + ":" + realm + ":" + password)), enc.GetBytes(":" + nonce + ":" + cnonce));
			string ha1 = Hex(Md5(a1));
			string ha2 = Hex(Md5(enc.GetBytes("AUTHENTICATE:" + digestUri)));
			string response = Hex(Md5(enc.GetBytes(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":" + qop + ":" + ha2)));
			string ha2Server = Hex(Md5(enc.GetBytes(":" + digestUri)));
			_expectedRspAuth = Hex(Md5(enc.GetBytes(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":" + qop + ":" + ha2Server)));

			StringBuilder sb = new StringBuilder();
			sb.Append("charset=utf-8,");
			sb.Append("username=\"").Append(userName.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append("\",");
			if (realm.Length > 0)
				sb.Append("realm=\"").Append(realm).Append("\",");
			sb.Append("nonce=\"").Append(nonce).Append("\",");
			sb.Append("nc=").Append(nc).Append(',');
			sb.Append("cnonce=\"").Append(cnonce).Append("\",");
			sb.Append("digest-uri=\"").Append(digestUri).Append("\",");
			sb.Append("response=").Append(response).Append(',');
			sb.Append("qop=").Append(qop);
			return Convert.ToBase64String(enc.GetBytes(sb.ToString()));
		}

		/// <summary>Checks the server's base64 "rspauth" answer.</summary>
		public bool CompareResponse(string response)
		{
			Dictionary<string, string> values = Parse(Encoding.UTF8.GetString(Convert.FromBase64String(response ?? "")));
			string rspauth;
			return values.TryGetValue("rspauth", out rspauth) && rspauth == _expectedRspAuth;
		}
	}
}
