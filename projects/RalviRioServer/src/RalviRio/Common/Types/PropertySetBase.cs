/*
 * Layers typed getters and setters over an abstract string indexer, so every value is stored as
 * text and null means no value. Each setter has a matching getter that parses the same format:
 * invariant-culture numbers, "c" time spans, ISO 8601 dates, Base64 bytes, comma-joined arrays,
 * nested property sets and "1"/"0" booleans. Secure strings are written encrypted with a key
 * derived per property name and tagged with a prefix; GetSecureString recognises two tagged forms
 * and returns untagged text unchanged. The encryption key depends on the property name, so
 * renaming a property makes its stored secret unreadable.
 */
namespace RalviRio.Common.Types
{
    using System;
    using System.Globalization;

    using RalviRio.Common.Logic;
    using RalviRio.Common.Security;

    /// <summary>
    /// Defines a property set.
    /// </summary>
    public abstract class PropertySetBase : IPropertyFindSvc, IPropertySaveSvc
    {
        /// <summary>
        /// Defines the string stored in properties identifying boolean values of true.
        /// </summary>
        public static readonly string True = "1";

        /// <summary>
        /// Defines the string stored in properties identifying boolean values of false.
        /// </summary>
        public static readonly string False = "0";

        /// <summary>
        /// Gets or sets a property value.
        /// </summary>
        public abstract string this[string name] { get; set; }

        /// <summary>
        /// Gets a boolean.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>The boolean value or null.</returns>
        public bool? GetBoolean(string name)
        {
            // Only the exact strings "1" and "0" map to a value; anything else, such as "true" or
            // "yes", returns null instead of throwing.
            var s = this[name];

            if (s == True)
            {
                return true;
            }

            if (s == False)
            {
                return false;
            }

            return null;
        }

        /// <summary>
        /// Gets a string.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>The string value or null.</returns>
        public string GetString(string name)
        {
            return this[name];
        }

        /// <summary>
        /// Gets a DateTime.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>The DateTime value or null.</returns>
        public DateTime? GetDateTime(string name)
        {
            var s = this[name];

            if (s == null)
            {
                return null;
            }

            // Parsing is done by DateFormatter, the same helper SetValue uses to write the text.
            return DateFormatter.FromISO8601String(s);
        }

        /// <summary>
        /// Gets a TimeSpan.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>The TimeSpan value or null.</returns>
        public TimeSpan? GetTimeSpan(string name)
        {
            string s = this[name];

            if (s == null)
            {
                return null;
            }

            // The "c" format matches what SetValue writes, e.g. one day, two hours, three minutes
            // and four seconds as "1.02:03:04"; any other text throws FormatException.
            return TimeSpan.ParseExact(s, "c", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets an integer.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>The integer value or null.</returns>
        public int? GetInt32(string name)
        {
            string s = this[name];

            if (s == null)
            {
                return null;
            }

            // Throws FormatException on non-numeric text and OverflowException when the value does
            // not fit, e.g. "3000000000", which GetInt64 still reads.
            return int.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets a long.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>The long value or null.</returns>
        public long? GetInt64(string name)
        {
            string s = this[name];

            if (s == null)
            {
                return null;
            }

            return long.Parse(s, CultureInfo.InvariantCulture);
        }

        static string GetEncryptionKey(string name)
        {
            // The key joins a prefix, the property name and the Base64 application key, so each
            // property name gets its own key and a value copied to another name will not decrypt.
            return KeyDerivation.KeyPrefixProvider() + name + Convert.ToBase64String(KeyManagement.ApplicationKey);
        }

        /// <summary>
        /// Gets a secure string.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>The SecureString value or null.</returns>
        public string GetSecureString(string name)
        {
            string s = this[name];
            if (s == null)
            {
                return null;
            }

            // The "!Marked!" form holds ciphertext after the prefix; any decryption failure
            // returns null, so a wrong key looks the same as a missing value.
            if (s.StartsWith("!Marked!", StringComparison.Ordinal))
            {
                try
                {
                    return StringCipher.Decrypt(s.Substring("!Marked!".Length), GetEncryptionKey(name));
                }
                catch
                {
                    return null;
                }
            }
            else if (s.StartsWith("!Encrypted!", StringComparison.Ordinal))
            {
                try
                {
                    // The "!Encrypted!" form is unwrapped with the local-machine-user cipher,
                    // using "MSPropertySet" plus the name as the extra input.
                    string t = StringCipher.DecryptWithLocalMachineUser(s.Substring("!Encrypted!".Length), "MSPropertySet" + name);
                    // The unwrapped text must itself carry the "!Marked!" prefix, which is
                    // stripped and the rest decrypted with the per-name key; otherwise the value is
                    // treated as absent.
                    if (!t.StartsWith("!Marked!", StringComparison.Ordinal))
                    {
                        return null;
                    }
                    return StringCipher.Decrypt(t.Substring("!Marked!".Length), GetEncryptionKey(name));
                }
                catch
                {
                    return null;
                }
            }

            // Text with neither prefix is returned as stored, so a value written with SetValue can
            // still be read here.
            return s;
        }

        /// <summary>
        /// Gets a property set.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>The PropertySet value or null.</returns>
        public PropertySet GetPropertySet(string name)
        {
            var s = this[name];

            if (s == null)
            {
                return null;
            }

            // A nested set is stored as its own serialized string and rebuilt by
            // PropertySet.Deserialize.
            return PropertySet.Deserialize(s);
        }

        /// <summary>
        /// Gets a binary.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>The byte[] value or null.</returns>
        public byte[] GetBinary(string name)
        {
            string s = this[name];

            if (s == null)
            {
                return null;
            }

            // Throws FormatException when the stored text is not valid Base64.
            return Convert.FromBase64String(s);
        }

        /// <summary>
        /// Gets an array.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>The string[] value or null.</returns>
        public string[] GetArray(string name)
        {
            string s = this[name];

            if (s == null)
            {
                return null;
            }

            // Splits on commas through StringUtil, the counterpart of the Join used by the array
            // setter.
            return Common.StringUtil.Split(s, ',');
        }

        /// <summary>
        /// Sets a string.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The new value.</param>
        public void SetValue(string name, string value)
        {
            this[name] = value;
        }

        /// <summary>
        /// Sets a nullable bool.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The new value.</param>
        public void SetValue(string name, bool? value)
        {
            if (value.HasValue)
            {
                // Writes the same "1"/"0" constants GetBoolean compares against.
                this[name] = value.Value ? True : False;
            }
            else
            {
                this[name] = null;
            }
        }

        /// <summary>
        /// Sets a nullable long.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The new value.</param>
        public void SetValue(string name, long? value)
        {
            if (value.HasValue)
            {
                // Invariant culture keeps the digits free of culture-specific separators so
                // GetInt64 can parse them back; GetInt32 also reads the value when it fits an int.
                this[name] = value.Value.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                this[name] = null;
            }
        }

        /// <summary>
        /// Sets a nullable DateTime.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The new value.</param>
        public void SetValue(string name, DateTime? value)
        {
            if (value.HasValue)
            {
                // Written through DateFormatter so GetDateTime can read it back with
                // FromISO8601String.
                this[name] = DateFormatter.ToISO8601String(value.Value);
            }
            else
            {
                this[name] = null;
            }
        }

        /// <summary>
        /// Sets a nullable TimeSpan.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The new value.</param>
        public void SetValue(string name, TimeSpan? value)
        {
            if (value.HasValue)
            {
                // The "c" format is the exact form GetTimeSpan parses.
                this[name] = value.Value.ToString("c", CultureInfo.InvariantCulture);
            }
            else
            {
                this[name] = null;
            }
        }

        /// <summary>
        /// Sets a property set.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The new value.</param>
        public void SetValue(string name, PropertySet value)
        {
            if (value != null)
            {
                // Stores the nested set as one string, so later changes to the passed PropertySet
                // are not reflected until it is set again.
                this[name] = value.Serialize();
            }
            else
            {
                this[name] = null;
            }
        }

        /// <summary>
        /// Sets a binary.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The new value.</param>
        public void SetValue(string name, byte[] value)
        {
            if (value != null)
            {
                // Stored as Base64 text through the string overload.
                SetValue(name, Convert.ToBase64String(value));
            }
            else
            {
                this[name] = null;
            }
        }

        /// <summary>
        /// Sets an array.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The new value.</param>
        public void SetValue(string name, string[] value)
        {
            if (value != null)
            {
                // Joined with ',' through StringUtil so GetArray can split it back.
                SetValue(name, Common.StringUtil.Join(value, ',', true));
            }
            else
            {
                this[name] = null;
            }
        }

        /// <summary>
        /// Sets a value in the PropertySet.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value to set.</param>
        public void SetSecureString(string name, string value)
        {
            if (value == null)
            {
                this[name] = null;
            }
            else
            {
                // This setter only writes the "!Marked!" form, encrypted with the per-name key
                // from GetEncryptionKey.
                this[name] = "!Marked!" + StringCipher.Encrypt(value, GetEncryptionKey(name));
            }
        }
    }
}
