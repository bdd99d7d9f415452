/*
 * Holds a user account as stored in JSON and creates and checks its password hashes. A new hash
 * has the form salt, '#', then a PBKDF2 hash of salt + password + a suffix chosen by password
 * kind, so a user password and an API password never share a hash input. Checking splits the
 * stored value at '#', rebuilds the same input with the stored salt and asks PasswordHasher to
 * compare. An older scheme, an HMAC-SHA1 of user name and password, can still be checked.
 * ValidateObject checks field formats before an account is accepted.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using RalviRio.Common.Types;
using Newtonsoft.Json;

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	sealed class UserAccount
	{
	    /// <summary>
	    /// The only non-empty value ValidateObject accepts for hashAlgorithm and apiHashAlgorithm.
	    /// </summary>
	    public static readonly string PasswordTypePBKDF2 = "PBKDF2-1";

		/// <summary>
		/// Computes a keyed HMAC-SHA1 over "userName|password", UTF-8 encoded, and returns it as
		/// Base64; the 20-byte digest always gives a 28-character string. A change to the user name
		/// changes the hash.
		/// </summary>
		static string CreatePasswordHashLegacy(string userName, string password)
		{
			string key = "<legacy-hmac-key>";
			var keyBytes = Encoding.ASCII.GetBytes(key);
			var input = userName + "|" + password;
			var inputBytes = Encoding.UTF8.GetBytes(input);
			using (var hmac = new HMACSHA1(keyBytes, false))
            {
                var hashBytes = hmac.ComputeHash(inputBytes);
				return Convert.ToBase64String(hashBytes);
			}
		}

		public static bool CheckPasswordHashLegacy(string passwordHash, string username, string password)
		{
			string newHash = CreatePasswordHashLegacy(username, password);
			// Plain string equality with the stored Base64 value.
			return newHash == passwordHash;
		}

		public static bool CheckUserPasswordHash(string passwordHash, string password)
		{
		    return CheckPasswordHash(passwordHash, password, PasswordType.User);
		}

		public static bool CheckApiPasswordHash(string passwordHash, string password)
		{
		    return CheckPasswordHash(passwordHash, password, PasswordType.Api);
		}

	    /// <summary>
	    /// The stored value must split at '#' into exactly two parts, otherwise ArgumentException
	    /// is thrown; a null passwordHash throws before that point. The salt part is Base64, which
	    /// cannot contain '#'.
	    /// </summary>
	    static bool CheckPasswordHash(string passwordHash, string password, PasswordType passwordType)
		{
			var parts = passwordHash.Split('#');
			if (parts.Length != 2)
			{
				throw new ArgumentException("Invalid format.", nameof(passwordHash));
			}
		    var saltedPassword = PrepareHashString(parts[0], password, passwordType);
			return PasswordHasher.IsPBKDF2HashOf(parts[1], saltedPassword);
		}

	    /// <summary>
	    /// The suffix differs by password kind, so a hash made with CreateApiPasswordHash does not
	    /// verify through CheckUserPasswordHash for the same password.
	    /// </summary>
	    static string PrepareHashString(string salt, string password, PasswordType passwordType)
        {
            switch (passwordType)
            {
                case PasswordType.User:
                    return $"{salt}{password}<user-password-pepper>";
                case PasswordType.Api:
                    return $"{salt}{password}<api-password-pepper>";
                default:
                    throw new ArgumentException("Invalid value of passwordType");
            }
        }

		public static string CreateUserPasswordHash(string password)
		{
		    return CreatePasswordHash(password, PasswordType.User);
		}

		public static string CreateApiPasswordHash(string password)
		{
			return CreatePasswordHash(password, PasswordType.Api);
		}

        enum PasswordType
        {
            User,
            Api
        }

	    static string CreatePasswordHash(string password, PasswordType passwordType)
		{
			if (password == null)
			{
				throw new ArgumentNullException(nameof(password));
			}
			// 16 random bytes always encode to a 24-character Base64 salt ending in "==". Because
			// each call draws a fresh salt, the same password hashes differently every time.
			byte[] r = new byte[16];
			rnd.GetBytes(r);
			var salt = Convert.ToBase64String(r);
			Logger.Info("Generating new password hash with salt $ ...", salt);
		    var saltedPassword = PrepareHashString(salt, password, passwordType);
		    return $"{salt}#{PasswordHasher.GetPBKDF2SaltedHash(saltedPassword)}";
        }

		public void ValidateObject(string paramName)
		{
			ArgumentValidator.UserName(UserName, paramName + ".userName");
			ArgumentValidator.StringOrNull(FullName, paramName + ".fullName");
			ArgumentValidator.EmailAddressOrNull(EmailAddress, paramName + ".emailAddress");
			// A null or empty algorithm name is allowed; any other value must be exactly PBKDF2-1.
			if (!string.IsNullOrEmpty(HashAlgorithm) && HashAlgorithm != PasswordTypePBKDF2)
            {
                throw new ArgumentOutOfRangeException(paramName + ".hashAlgorithm");
            }
			if (!string.IsNullOrEmpty(ApiHashAlgorithm) && ApiHashAlgorithm != PasswordTypePBKDF2)
			{
				throw new ArgumentOutOfRangeException(paramName + ".apiHashAlgorithm");
			}
			if (MFAStatus.HasValue)
			{
				ArgumentValidator.EnumValue(MFAStatus.Value, paramName + ".mfaStatus");
			}
			// The MFA secret is checked only when present, and must then be valid Base64.
			if (!string.IsNullOrEmpty(MFASecret))
			{
				ArgumentValidator.Base64String(MFASecret, paramName + ".mfaSecret");
			}
		}

		[JsonProperty("userName")]
		public string UserName
		{
			get { return _userName; }
			set { _userName = value; }
		}

		[JsonProperty("fullName")]
		public string FullName
		{
			get { return _fullName; }
			set { _fullName = value; }
		}

		[JsonProperty("emailAddress")]
		public string EmailAddress
		{
			get { return _emailAddress; }
			set { _emailAddress = value; }
		}

		/// <summary>
		/// Null hashes and null algorithm names are left out of the JSON when writing.
		/// </summary>
		[JsonProperty("passwordHash", NullValueHandling = NullValueHandling.Ignore)]
		public string PasswordHash
		{
			get { return _passwordHash; }
			set { _passwordHash = value; }
		}

		[JsonProperty("hashAlgorithm", NullValueHandling = NullValueHandling.Ignore)]
		public string HashAlgorithm
		{
			get { return _hashAlgorithm; }
			set { _hashAlgorithm = value; }
		}

		/// <summary>
		/// A null MFA status, the default for this nullable type, is left out when writing.
		/// </summary>
		[JsonProperty("mfaStatus", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(EnumConverter))]
		public MFAStatus? MFAStatus
		{
			get { return _mfaStatus; }
			set { _mfaStatus = value; }
		}

		[JsonProperty("mfaSecret", NullValueHandling = NullValueHandling.Ignore)]
		public string MFASecret
		{
			get { return _mfaSecret; }
			set { _mfaSecret = value; }
		}

		[JsonProperty("apiPasswordHash", NullValueHandling = NullValueHandling.Ignore)]
		public string ApiPasswordHash
		{
			get { return _apiPasswordHash; }
			set { _apiPasswordHash = value; }
		}

		[JsonProperty("apiHashAlgorithm", NullValueHandling = NullValueHandling.Ignore)]
		public string ApiHashAlgorithm
		{
			get { return _apiHashAlgorithm; }
			set { _apiHashAlgorithm = value; }
		}

		string _userName;
		string _fullName;
		string _emailAddress;
		string _passwordHash;
		string _hashAlgorithm;
		MFAStatus? _mfaStatus;
		string _mfaSecret;
		string _apiPasswordHash;
		string _apiHashAlgorithm;

	    /// <summary>
	    /// One generator shared by all instances, used here only to make salts.
	    /// </summary>
	    static readonly RandomNumberGenerator rnd = RandomNumberGenerator.Create();

		const char hashDelimiter = '#';
	}
