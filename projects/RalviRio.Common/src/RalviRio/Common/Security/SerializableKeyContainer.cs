/*
 * Holds a versioned set of named keys in JSON and protects it with an HMAC-SHA256 signature.
 * Deserialize parses the text and then runs Validate, which checks every entry and recomputes the
 * signature with the key that belongs to the stored Version. ToString works the other way: it
 * re-signs with version 2, stamps Version 2 and writes indented JSON. Only the Keys dictionary is
 * signed, and it is serialized with the shared settings field, so any change to those settings
 * changes every signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace RalviRio.Common.Security
{
    internal sealed class SerializableKeyContainer
    {
        /// <summary>
        /// One stored key entry, serialized with short JSON property names; the checksum and
        /// passphrase kind are optional.
        /// </summary>
        internal sealed class SerializableKey
        {
            [JsonProperty("key")]
            internal string Key { get; set; }

            [JsonProperty("mode")]
            internal KeyMode Mode { get; set; }

            [JsonProperty("id")]
            internal Guid Id { get; set; }

            [JsonProperty("timestamp")]
            internal DateTime Timestamp { get; set; }

            [JsonProperty("checksum")]
            internal string Checksum { get; set; }

            [JsonProperty("kind")]
            internal PassphraseKind? PassphraseKind { get; set; }

            /// <summary>
            /// An entry is valid only if it has a non-empty Id, a Timestamp other than
            /// DateTime.MinValue and a non-null Key, and its Mode is not None. Enum.IsDefined also
            /// rejects a mode number read from JSON that names no KeyMode member, for example 99.
            /// </summary>
            internal bool IsValid
            {
                get
                {
                    if (this.Id == Guid.Empty || this.Timestamp == DateTime.MinValue || this.Key == null || this.Mode == KeyMode.None || !Enum.IsDefined(typeof(KeyMode), this.Mode))
                    {
                        return false;
                    }
                    return true;
                }
            }

            /// <summary>
            /// Copies the entry field by field; the fields are strings, enums and value types, so
            /// the copy can change independently of the original.
            /// </summary>
            internal SerializableKey Copy()
            {
                return new SerializableKey
                {
                    Key = this.Key,
                    Mode = this.Mode,
                    Id = this.Id,
                    Timestamp = this.Timestamp,
                    Checksum = this.Checksum,
                    PassphraseKind = this.PassphraseKind
                };
            }
        }

        [JsonProperty("version")]
        internal int Version { get; set; }

        [JsonProperty("key")]
        internal string Key { get; set; }

        [JsonProperty("timestamp")]
        internal DateTime Timestamp { get; set; }

        [JsonProperty("id")]
        internal Guid Id { get; set; }

        [JsonProperty("signature")]
        internal string Signature { get; set; }

        /// <summary>
        /// The dictionary key is the entry's name. This dictionary is the only data fed into
        /// GetSignature.
        /// </summary>
        [JsonProperty("keys")]
        internal Dictionary<string, SerializableKey> Keys { get; set; }

        /// <summary>
        /// Used both for ToString and for the signed payload. NullValueHandling.Ignore leaves null
        /// Checksum or kind values out of the signed JSON.
        /// </summary>
        private JsonSerializerSettings settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateFormatHandling = DateFormatHandling.IsoDateFormat
        };

        internal SerializableKeyContainer()
        {
            this.Keys = new Dictionary<string, SerializableKey>();
            // New containers start at version 2, the version ToString always writes.
            this.Version = 2;
        }

        /// <summary>
        /// Builds a new dictionary and copies every entry, so changes to the copy's entries never
        /// reach this container.
        /// </summary>
        internal SerializableKeyContainer Copy()
        {
            var keys = new Dictionary<string, SerializableKey>();
            foreach (KeyValuePair<string, SerializableKey> kvp in this.Keys)
            {
                keys[kvp.Key] = kvp.Value.Copy();
            }
            return new SerializableKeyContainer
            {
                Version = this.Version,
                Key = this.Key,
                Timestamp = this.Timestamp,
                Id = this.Id,
                Signature = this.Signature,
                Keys = keys
            };
        }

        /// <summary>
        /// Throws the generic invalid-key error if any entry fails IsValid, or if the container's
        /// Id, Timestamp or Key is missing. With validateSignature set, it also throws when the
        /// stored Signature differs from the one recomputed for Version. A Version other than 1 or
        /// 2 makes GetSignature throw an ArgumentException instead.
        /// </summary>
        internal void Validate(bool validateSignature)
        {
            if (!this.Keys.Values.All(k => k.IsValid) || this.Id == Guid.Empty || this.Timestamp == DateTime.MinValue || this.Key == null || (validateSignature && this.Signature != this.GetSignature(Version)))
            {
                throw new Exception(Strings.IDS_ERR_KEY_INVALID);
            }
        }

        /// <summary>
        /// MissingMemberHandling.Ignore lets unknown JSON properties pass. Input that yields null,
        /// such as the JSON literal null, raises the deserialization error; anything else must pass
        /// full validation, signature included.
        /// </summary>
        internal static SerializableKeyContainer Deserialize(string data)
        {
            var serializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            SerializableKeyContainer result = JsonConvert.DeserializeObject<SerializableKeyContainer>(data, serializerSettings);
            if (result != null)
            {
                result.Validate(true);
            }
            else
            {
                throw new Exception(Strings.IDS_ERR_KEY_DESERIALIZATION);
            }
            return result;
        }

        /// <summary>
        /// Fills a fixed 256-byte HMAC key for version 1 signatures. It is computed only from the
        /// loop index and a constant length, so every call returns the same bytes.
        /// </summary>
        private static byte[] GetSignatureKey1()
        {
            string[] split = new string[] { "RalviRio", "Server" };
            int length = string.Concat(split).Length;
            var buffer = new byte[256];
            for (int i = 0; i < 256; ++i)
            {
                buffer[i] = i % length == 0 ? (byte) ((int) Math.Exp((double) (i / length)) % 255) : (byte) ((int) Math.Pow((double) i, Math.PI) % 255);
            }
            return buffer;
        }

        /// <summary>
        /// Builds the version 2 HMAC key in the same way as GetSignatureKey1, but with a different
        /// length and exponent, so the two versions never share a key.
        /// </summary>
        private static byte[] GetSignatureKey2()
        {
            string[] split = new string[] { "RalviRio", "Server", "Server", "Server", "RalviRio", "Support" };
            int length = string.Concat(split).Length;
            var buffer = new byte[256];
            for (int i = 0; i < 256; ++i)
            {
                buffer[i] = i % length == 0 ? (byte) ((int) Math.Exp((double) (i / length)) % 255) : (byte) ((int) Math.Pow((double) i, Math.Sin(Math.Exp(1.0))) % 255);
            }
            return buffer;
        }

        /// <summary>
        /// Serializes only Keys, compactly and with the shared settings, then returns the Base64
        /// HMAC-SHA256 of its UTF-8 bytes under the version's key.
        /// </summary>
        private string GetSignature(int version)
        {
            string data = JsonConvert.SerializeObject(this.Keys, Formatting.None, this.settings);
            byte[] key;
            switch (version)
            {
                case 1:
                    key = GetSignatureKey1();
                    break;
                case 2:
                    key = GetSignatureKey2();
                    break;
                default:
                    throw new ArgumentException("Invalid container version", "version");
            }
            using (var hmac = new HMACSHA256(key))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        /// <summary>
        /// Changes the container: it re-signs with version 2 and sets Version to 2 before
        /// serializing. A version 1 container that passes through here comes out as version 2.
        /// </summary>
        public override string ToString()
        {
            this.Signature = this.GetSignature(2);
            this.Version = 2;
            return JsonConvert.SerializeObject(this, Formatting.Indented, this.settings);
        }
    }
}
