using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Named string values (settings of a store, a profile, a file group, an audit event), kept as one JSON object
/// when serialized. A null value removes the name; typed reads return null for a missing or unreadable value.
/// </summary>
public class PropertyBag
{
	private readonly SortedDictionary<string, string> values = new SortedDictionary<string, string>(StringComparer.Ordinal);

	public virtual string this[string name]
	{
		get
		{
			string value;
			return values.TryGetValue(name, out value) ? value : null;
		}
		set
		{
			if (value == null)
			{
				values.Remove(name);
			}
			else
			{
				values[name] = value;
			}
		}
	}

	public ICollection<string> Keys => values.Keys;

	public int Count => values.Count;

	public void Clear()
	{
		values.Clear();
	}

	/// <summary>
	/// The value, or defaultValue when there is none.
	/// </summary>
	public string Get(string name, string defaultValue)
	{
		return this[name] ?? defaultValue;
	}

	public string ReadString(string name)
	{
		return this[name];
	}

	public bool? ReadBoolean(string name)
	{
		return ParseBoolean(this[name]);
	}

	/// <summary>A stored boolean ("1"/"true"/"True", "0"/"false"/"False"); null for anything else.</summary>
	public static bool? ParseBoolean(string value)
	{
		switch (value)
		{
			case "1":
			case "true":
			case "True":
				return true;
			case "0":
			case "false":
			case "False":
				return false;
			default:
				return null;
		}
	}

	public int? ReadInt32(string name)
	{
		int value;
		return int.TryParse(this[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : (int?)null;
	}

	public long? ReadInt64(string name)
	{
		long value;
		return long.TryParse(this[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : (long?)null;
	}

	public void Write(string name, string value)
	{
		this[name] = value;
	}

	/// <summary>
	/// Writes a number or a flag ("1"/"0"); null removes the name (the literal null goes to the string overload).
	/// </summary>
	public void Write(string name, object value)
	{
		this[name] = value == null ? null : value is bool ? ((bool)value ? "1" : "0") : Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Reads a value written by <see cref="WriteProtectedString"/>.
	/// </summary>
	public string ReadProtectedString(string name)
	{
		string value = this[name];
		if (value == null)
		{
			return null;
		}
		return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.LocalMachine));
	}

	/// <summary>
	/// Writes a secret encrypted for this machine.
	/// </summary>
	public void WriteProtectedString(string name, string value)
	{
		this[name] = value == null ? null : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.LocalMachine));
	}

	public string ReadPassword(string name)
	{
		return ReadProtectedString(name);
	}

	public void WritePassword(string name, string value)
	{
		WriteProtectedString(name, value);
	}

	public string Serialize()
	{
		return JsonConvert.SerializeObject(values);
	}

	public static PropertyBag Deserialize(string serialized)
	{
		var result = new PropertyBag();
		result.Load(serialized);
		return result;
	}

	protected void Load(string serialized)
	{
		if (!string.IsNullOrEmpty(serialized))
		{
			foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, string>>(serialized))
			{
				this[pair.Key] = pair.Value;
			}
		}
	}

	public PropertyBag Clone()
	{
		return Deserialize(Serialize());
	}

	/// <summary>
	/// The values as a session operation's argument (ApiSerializer): their JSON text, as RecoveryProperties go. The
	/// client sends its profile settings as PropertyBag (ProfileTest, ProfileGetFolders …) and the server reads them as
	/// RecoveryProperties; without it they went as the JSON of the bag object, which the server could not read.
	/// </summary>
	public void Serialize(System.IO.BinaryWriter writer)
	{
		writer.Write(Serialize());
	}

	public static PropertyBag Deserialize(System.IO.BinaryReader reader)
	{
		return Deserialize(reader.ReadString());
	}
}
