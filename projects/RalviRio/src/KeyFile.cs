using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RalviRio.Common.Security;
using Newtonsoft.Json;

/// <summary>
/// A signed file holding key entries.
/// </summary>
internal sealed class KeyFile
{
	/// <summary>
	/// The version of the file format. Allows future switches to other file formats without breaking compatibility.
	/// </summary>
	[JsonProperty("version")]
	internal int Version { get; set; }

	/// <summary>
	/// The key stored in the file.
	/// </summary>
	[JsonProperty("key")]
	internal string Key { get; set; }

	/// <summary>
	/// The timestamp when the last change has been written to the file.
	/// </summary>
	[JsonProperty("timestamp")]
	internal DateTime Timestamp { get; set; }

	/// <summary>
	/// The ID of the file.
	/// </summary>
	[JsonProperty("id")]
	internal Guid Id { get; set; }


	/// <summary>
	/// A signature to prevent tampering with the file.
	/// </summary>
	[JsonProperty("signature")]
	internal string Signature { get; set; }

	/// <summary>
	/// All key entries of the file.
	/// </summary>
	[JsonProperty("keys")]
	internal Dictionary<string, KeyEntry> Keys { get; set; }

	private JsonSerializerSettings jsonSettings = new JsonSerializerSettings
	{
		NullValueHandling = NullValueHandling.Ignore,
		DateFormatHandling = DateFormatHandling.IsoDateFormat
	};

	internal KeyFile()
	{
		Keys = new Dictionary<string, KeyEntry>();
		Version = 2;
	}

	/// <summary>
	/// Create a deep copy of this KeyFile object.
	/// </summary>
	/// <returns>A new KeyFile with the same properties.</returns>
	internal KeyFile Copy()
	{
		var credentialsCopy = new Dictionary<string, KeyEntry>();
		foreach (var kv in Keys)
		{
			credentialsCopy[kv.Key] = kv.Value.Copy();
		}

		var copy = new KeyFile
		{
			Version = Version,
			Key = Key,
			Timestamp = Timestamp,
			Id = Id,
			Signature = Signature,
			Keys = credentialsCopy
		};

		return copy;
	}

	/// <summary>
	/// Validate the KeyFile object.
	/// </summary>
	/// <param name="validateSignature">Whether to validate the signature or not. This should only be necessary when checking a file on disk, but not for a file that is created in the client.</param>
	internal void Validate(bool validateSignature)
	{
		if (!Keys.Values.All(x => x.IsValid) || Id == Guid.Empty || Timestamp == DateTime.MinValue || Key == null ||
			(validateSignature && Signature != GetSignature(Version)))
		{
			throw new Exception("Invalid key file.");
		}
	}

	/// <summary>
	/// Parse a KeyFile from string.
	/// </summary>
	/// <param name="str">The string to parse.</param>
	/// <returns>The KeyFile object that was deserialized from the string.</returns>
	/// <exception cref="Exception">Thrown when the string is invalid.</exception>
	internal static KeyFile FromString(string str)
	{
		var settings = new JsonSerializerSettings()
		{
			NullValueHandling = NullValueHandling.Ignore,
			DateFormatHandling = DateFormatHandling.IsoDateFormat,
			MissingMemberHandling = MissingMemberHandling.Ignore
		};
		var pf = JsonConvert.DeserializeObject<KeyFile>(str, settings);
		if (pf != null)
		{
			pf.Validate(true);
		}
		else
		{
			throw new Exception("Invalid key file format.");
		}

		return pf;
	}

	/// <summary>
	/// Get the key that is used to sign and verify v1 key files. Should no longer be used.
	/// </summary>
	/// <returns>The key for v1 KeyFile signatures.</returns>
	private static byte[] GetKeyV1()
	{
		var key = new byte[256];
		for (int i = 0; i < key.Length; i++)
		{
			if (i % 2 == 0)
			{
				key[i] = (byte)((int)Math.Exp(i / 2) % 255);
			}
			else
			{
				key[i] = (byte)((int)Math.Pow(i, Math.PI) % 255);
			}
		}
		return key;
	}

	/// <summary>
	/// Get the key that is used to sign and verify v2 key files.
	/// </summary>
	/// <returns>The key for v2 KeyFile signatures.</returns>
	private static byte[] GetKeyV2()
	{
		var key = new byte[256];
		for (int i = 0; i < key.Length; i++)
		{
			if (i % 6 == 0)
			{
				key[i] = (byte) ((int)Math.Exp(i / 6) % 255);
			}
			else
			{
				key[i] = (byte) ((int)Math.Pow(i, Math.Sin(Math.Exp(1))) % 255);
			}
		}
		return key;
	}

	/// <summary>
	/// Get the signature of the KeyFile using an HMAC and a versioned key.
	/// </summary>
	/// <param name="version">The version of the format and signature.</param>
	/// <returns>The signature.</returns>
	private string GetSignature(int version)
	{
		string message = JsonConvert.SerializeObject(Keys, Formatting.None, jsonSettings);

		byte[] key;
		switch (version)
		{
			case 1:
				key = KeyFile.GetKeyV1();
				break;
			case 2:
				key = KeyFile.GetKeyV2();
				break;
			default:
				throw new ArgumentException("Unknown version. Probably the key file is invalid.", nameof(version));
		}
		using (var hmac = new HMACSHA256(key))
		{
			return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
		}
	}

	/// <summary>
	/// Convert the KeyFile object to string, using JSON, in the most recent format version.
	/// </summary>
	/// <returns>The JSON string representing the KeyFile.</returns>
	public override string ToString()
	{
		Signature = GetSignature(2);
		Version = 2;

		return JsonConvert.SerializeObject(this, Formatting.Indented, jsonSettings);
	}

	/// <summary>
	/// One entry of the key file.
	/// </summary>
	internal class KeyEntry
	{
		/// <summary>
		/// The encrypted secret.
		/// </summary>
		[JsonProperty("key")]
		internal string Key { get; set; }

		/// <summary>
		/// How the secret was encrypted.
		/// </summary>
		[JsonProperty("mode")]
		internal KeyMode Mode { get; set; }

		/// <summary>
		/// The ID of the entry.
		/// </summary>
		[JsonProperty("id")]
		internal Guid Id { get; set; }

		/// <summary>
		/// The timestamp when this entry has been modified.
		/// </summary>
		[JsonProperty("timestamp")]
		internal DateTime Timestamp { get; set; }

		/// <summary>
		/// A checksum of the secret.
		/// </summary>
		[JsonProperty("checksum")]
		internal string Checksum { get; set; }

		/// <summary>
		/// An optional value which indicates whether the secret is user specified or has been randomly generated. Only informational.
		/// </summary>
		[JsonProperty("kind")]
		internal PassphraseKind? PassphraseKind { get; set; }

		/// <summary>
		/// Determines if the entry is complete and valid.
		/// </summary>
		internal bool IsValid
		{
			get
			{
				if (Id == Guid.Empty || Timestamp == DateTime.MinValue || Key == null || Mode == KeyMode.None || 
					!Enum.IsDefined(typeof(KeyMode), Mode))
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Create a copy of the entry.
		/// </summary>
		/// <returns>A deep copy of the instance.</returns>
		internal KeyEntry Copy()
		{
			var copy = new KeyEntry
			{
				Key = Key,
				Mode = Mode,
				Id = Id,
				Timestamp = Timestamp,
				Checksum = Checksum,
				PassphraseKind = PassphraseKind
			};
			return copy;
		}
	}
}
