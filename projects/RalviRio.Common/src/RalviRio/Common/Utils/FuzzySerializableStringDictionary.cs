using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace RalviRio.Common.Utils
{
	/// <summary>
	/// Named string values (null removes a value) written as a JSON object; the entry "$" holds the signature.
	/// Reading tolerates unknown and missing entries.
	/// </summary>
	public class FuzzySerializableStringDictionary
	{
		private readonly SortedDictionary<string, string> _values = new SortedDictionary<string, string>(StringComparer.Ordinal);

		public IEnumerable<string> Keys
		{
			get { return new List<string>(_values.Keys); }
		}

		public string Get(string name)
		{
			string value;
			return _values.TryGetValue(name, out value) ? value : null;
		}

		public void Set(string name, string value)
		{
			if (value == null)
				_values.Remove(name);
			else
				_values[name] = value;
		}

		public void Remove(string name)
		{
			_values.Remove(name);
		}

		public override string ToString()
		{
			var serializer = new DataContractJsonSerializer(typeof(Dictionary<string, string>), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
			using (var ms = new MemoryStream())
			{
				serializer.WriteObject(ms, new Dictionary<string, string>(_values));
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		public void FromString(string text)
		{
			_values.Clear();
			// no text (e.g. a server without licence: LicenseGetInfo gives none): no entries
			if (string.IsNullOrEmpty(text))
				return;
			var serializer = new DataContractJsonSerializer(typeof(Dictionary<string, string>), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
			using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(text ?? string.Empty)))
			{
				var values = (Dictionary<string, string>)serializer.ReadObject(ms);
				foreach (var pair in values)
					Set(pair.Key, pair.Value);
			}
		}

		/// <summary>
		/// Whether the "$" entry is the publisher's signature of the other entries. The signature scheme and the
		/// publisher's verification key are not in the first commit, so no signature is accepted.
		/// </summary>
		protected bool VerifySignature(string verificationKey)
		{
			return false;
		}
	}
}
