/*
 * Stores license fields as JSON with a signature line in front: ToSignedString writes the
 * signature, a CRLF, then indented JSON, and FromSignedString and the public Verify split that
 * text back at the first CRLF. Both pass the two parts and a key to LicenseSigner, which creates
 * or checks the signature. FromSignedString returns null instead of throwing when the text cannot
 * be split or the check fails.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal sealed class SignedLicense
{
	private string licenseType;
	[JsonProperty("licenseType")]
	public string LicenseType
	{
		get { return this.licenseType; }
		set { this.licenseType = value; }
	}

	private DateTime timestamp;
	[JsonProperty("timestamp")]
	public DateTime Timestamp
	{
		get { return this.timestamp; }
		set { this.timestamp = value; }
	}

	private string productKey;
	[JsonProperty("productKey")]
	public string ProductKey
	{
		get { return this.productKey; }
		set { this.productKey = value; }
	}

	private string machineName;
	[JsonProperty("machineName")]
	public string MachineName
	{
		get { return this.machineName; }
		set { this.machineName = value; }
	}

	private long customerID;
	[JsonProperty("customerID")]
	public long CustomerID
	{
		get { return this.customerID; }
		set { this.customerID = value; }
	}

	private string customerName;
	[JsonProperty("customerName")]
	public string CustomerName
	{
		get { return this.customerName; }
		set { this.customerName = value; }
	}

	private bool disabled;
	[JsonProperty("disabled")]
	public bool Disabled
	{
		get { return this.disabled; }
		set { this.disabled = value; }
	}

	private Dictionary<string, string> features;
	[JsonProperty("features")]
	public Dictionary<string, string> Features
	{
		get { return this.features; }
		set { this.features = value; }
	}

	/// <summary>
	/// Splits at the first CRLF only, so the JSON may contain further line breaks; for
	/// "abc\r\n{...}" the signature is "abc" and the data is "{...}". Returns false when there is
	/// no CRLF or either part is empty or whitespace.
	/// </summary>
	private static bool TrySplitSignedLicense(string signedLicense, out string licenseData, out string signature)
	{
		licenseData = null;
		signature = null;

		int indexLineEnd = signedLicense.IndexOf("\r\n");
		if (indexLineEnd < 0)
		{
			return false;
		}

		signature = signedLicense.Substring(0, indexLineEnd);

		// The substring still starts with the CRLF, so the trim removes it along with any trailing
		// CR or LF characters.
		licenseData = signedLicense.Substring(indexLineEnd).Trim('\r', '\n');

		return !String.IsNullOrWhiteSpace(signature) && !String.IsNullOrWhiteSpace(licenseData);
	}

	public static SignedLicense FromSignedString(string signedLicense, string key)
	{
		if (signedLicense == null)
		{
			throw new ArgumentNullException("signedLicense");
		}

		string licenseData, signature;
		if (!TrySplitSignedLicense(signedLicense, out licenseData, out signature))
		{
			return null;
		}
		if (key != null)
		{
			if (!Verify(licenseData, signature, key))
			{
				// license does not have a valid signature
				return null;
			}
		}

		return JsonConvert.DeserializeObject<SignedLicense>(licenseData);
	}

	public string ToSignedString(string key)
	{
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}

		// The signature covers this exact indented text, so the data split off on reading must
		// match it character for character.
		string licenseData = JsonConvert.SerializeObject(this, Formatting.Indented);
		string signature = LicenseSigner.Sign(licenseData, key);
		return signature + "\r\n" + licenseData;
	}

	private static bool Verify(string licenseData, string signature, string key)
	{
		return LicenseSigner.Verify(licenseData, signature, key);
	}

	/// <summary>
	/// Checks the signature without deserializing. Malformed text gives false, but a null argument
	/// throws.
	/// </summary>
	public static bool Verify(string signedLicense, string key)
	{
		if (signedLicense == null)
		{
			throw new ArgumentNullException("signedLicense");
		}

		if (key == null)
		{
			throw new ArgumentNullException("key");
		}

		string licenseData, signature;
		if (!TrySplitSignedLicense(signedLicense, out licenseData, out signature))
		{
			return false;
		}

		return Verify(licenseData, signature, key);
	}
}
