/*
 * Keeps an archive store's key file in memory as a dictionary of named entries, and reads and
 * writes that file. SetKey gives an entry a new ID and timestamp only when its bytes, mode,
 * passphrase kind or given ID change. IsCurrentComparedTo relies on this to tell containers apart
 * by entry IDs alone. FromString, Load and Save all run Validate, so a container that lacks any of
 * the four entries, or has one in the wrong mode, is neither accepted nor written.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RalviRio.Common.Security
{
	/// <summary>
	/// The key file of an archive store: the master key, the recovery key, the data encryption key (with its checksum)
	/// and the recovery passphrase, each stored encrypted in a SerializableKeyContainer (JSON, signed).
	/// A save writes a temporary file, moves the old file to a backup, moves the new one into place and then
	/// removes the temporary and backup files; while such files remain, no new key file may be created.
	/// </summary>
	public sealed class KeyContainer
	{
		/// <summary>
		/// These four names are the dictionary keys in the serialized file. Validate requires each
		/// one, so renaming one makes existing files fail to load.
		/// </summary>
		private const string MasterKeyName = "masterKey";
		private const string RecoveryKeyName = "recoveryKey";
		private const string EncryptionKeyName = "encryptionKey";
		private const string PassphraseName = "recoveryKeyPassphrase";
		/// <summary>
		/// Working files are named path.N.tmp and path.N.bak; LeftoverFiles finds them with the
		/// pattern name.*.ext.
		/// </summary>
		private const string TempExtension = "tmp";
		private const string BackupExtension = "bak";

		private readonly SerializableKeyContainer _container;

		/// <summary>
		/// A new container has a fresh ID and timestamp but no entries, so Save throws from
		/// Validate until all four keys are set.
		/// </summary>
		public KeyContainer()
		{
			_container = new SerializableKeyContainer();
			_container.Id = Guid.NewGuid();
			_container.Timestamp = DateTime.UtcNow;
		}

		/// <summary>
		/// Wraps a deserialized or copied container as it is, keeping its ID and timestamp.
		/// </summary>
		private KeyContainer(SerializableKeyContainer container)
		{
			_container = container;
		}

		public EncryptedKey EncryptedMasterKey
		{
			get { return ToEncryptedKey(GetKey(MasterKeyName)); }
		}

		public Guid? MasterKeyId
		{
			get { return GetKey(MasterKeyName)?.Id; }
		}

		public EncryptedKey EncryptedRecoveryKey
		{
			get { return ToEncryptedKey(GetKey(RecoveryKeyName)); }
		}

		public EncryptedKey EncryptedEncryptionKey
		{
			get { return ToEncryptedKey(GetKey(EncryptionKeyName)); }
		}

		public byte[] EncryptionKeyChecksum
		{
			get
			{
				string checksum = GetKey(EncryptionKeyName)?.Checksum;
				// The checksum is stored as Base64 text and decoded on every read, so each call
				// returns a new array. Without an encryption key entry the result is null.
				return checksum == null ? null : Convert.FromBase64String(checksum);
			}
		}

		public EncryptedKey EncryptedPassphrase
		{
			get { return ToEncryptedKey(GetKey(PassphraseName)); }
		}

		public void SetEncryptedMasterKey(byte[] key, KeyMode mode)
		{
			SetKey(MasterKeyName, key, mode);
		}

		public void SetEncryptedRecoveryKey(byte[] key, KeyMode mode)
		{
			SetKey(RecoveryKeyName, key, mode);
		}

		public void SetEncryptedPassphrase(byte[] key, KeyMode mode, PassphraseKind? passphraseKind, Guid? id = null)
		{
			SetKey(PassphraseName, key, mode, passphraseKind, id);
		}

		public void SetEncryptedEncryptionKey(byte[] key, byte[] checksum)
		{
			// SetKey clears Checksum whenever it replaces an entry, so the checksum must be
			// assigned after it. The mode is fixed to MasterKey because Validate requires it.
			SetKey(EncryptionKeyName, key, KeyMode.MasterKey).Checksum = Convert.ToBase64String(checksum);
		}

		/// <summary>
		/// Stores the data encryption key for the plugins on this machine (protected for the machine) as the container's own key.
		/// </summary>
		public void SetEncryptionKeyForPlugin(byte[] encryptionKey)
		{
			// LocalMachine scope lets any account on this machine unprotect the key, and no other
			// machine. The container also gets a new ID and timestamp.
			_container.Key = Convert.ToBase64String(ProtectedData.Protect(encryptionKey, null, DataProtectionScope.LocalMachine));
			_container.Id = Guid.NewGuid();
			_container.Timestamp = DateTime.UtcNow;
		}

		/// <summary>
		/// True where the other container holds the same master key, recovery key and passphrase entries (by their IDs).
		/// </summary>
		public bool IsCurrentComparedTo(KeyContainer other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));
			// Lifted Guid? equality treats two missing entries as equal. The encryption key entry
			// is not compared.
			return GetKey(MasterKeyName)?.Id == other.GetKey(MasterKeyName)?.Id
				&& GetKey(RecoveryKeyName)?.Id == other.GetKey(RecoveryKeyName)?.Id
				&& GetKey(PassphraseName)?.Id == other.GetKey(PassphraseName)?.Id;
		}

		internal KeyContainer Copy()
		{
			return new KeyContainer(_container.Copy());
		}

		private SerializableKeyContainer.SerializableKey GetKey(string name)
		{
			SerializableKeyContainer.SerializableKey key;
			// TryGetValue leaves key null when the name is absent, so callers get null instead of
			// an exception.
			_container.Keys.TryGetValue(name, out key);
			return key;
		}

		private SerializableKeyContainer.SerializableKey SetKey(string name, byte[] key, KeyMode mode, PassphraseKind? passphraseKind = null, Guid? id = null)
		{
			string base64Key = Convert.ToBase64String(key);
			var entry = GetKey(name);
			if (entry == null)
			{
				entry = new SerializableKeyContainer.SerializableKey();
				_container.Keys.Add(name, entry);
			}
			// Setting the same bytes, mode and kind again, with no ID given, keeps the old ID and
			// timestamp. Passing an ID that differs from the stored one forces an update to that
			// ID.
			if (base64Key != entry.Key || mode != entry.Mode || passphraseKind != entry.PassphraseKind || (id.HasValue && id.Value != entry.Id))
			{
				entry.Key = base64Key;
				entry.Id = id ?? Guid.NewGuid();
				entry.Timestamp = DateTime.UtcNow;
				entry.Mode = mode;
				entry.PassphraseKind = passphraseKind;
				// Any change drops the checksum, since it no longer matches the new key.
				entry.Checksum = null;
			}
			return entry;
		}

		private static EncryptedKey ToEncryptedKey(SerializableKeyContainer.SerializableKey entry)
		{
			if (entry == null)
				return null;
			return new EncryptedKey(Convert.FromBase64String(entry.Key), entry.Mode, entry.Checksum == null ? null : Convert.FromBase64String(entry.Checksum), entry.PassphraseKind, entry.Id);
		}

		private void Validate()
		{
			// All four entries are checked for presence first, so the lookups below never return
			// null.
			foreach (string name in new[] { MasterKeyName, EncryptionKeyName, RecoveryKeyName, PassphraseName })
			{
				if (GetKey(name) == null)
					throw new Exception("The key file lacks the entry " + name + ".");
			}
			var encryptionKey = GetKey(EncryptionKeyName);
			if (string.IsNullOrEmpty(encryptionKey.Checksum) || encryptionKey.Mode != KeyMode.MasterKey)
				throw new Exception("The key file's encryption key is invalid.");
			if (GetKey(RecoveryKeyName).Mode != KeyMode.Passphrase)
				throw new Exception("The key file's recovery key is invalid.");
			var passphrase = GetKey(PassphraseName);
			// Enum.IsDefined rejects a stored number that has no named PassphraseKind member.
			if (!passphrase.PassphraseKind.HasValue || !Enum.IsDefined(typeof(PassphraseKind), passphrase.PassphraseKind.Value) || passphrase.Mode != KeyMode.DPAPI)
				throw new Exception("The key file's recovery passphrase is invalid.");
		}

		public static KeyContainer FromString(string text)
		{
			var keyContainer = new KeyContainer(SerializableKeyContainer.Deserialize(text));
			keyContainer.Validate();
			return keyContainer;
		}

		public static KeyContainer Load(string path)
		{
			if (!File.Exists(path))
				throw new FileNotFoundException(path);
			return FromString(File.ReadAllText(path, Encoding.UTF8));
		}

		public override string ToString()
		{
			return _container.ToString();
		}

		/// <summary>
		/// False while temporary or backup files of an interrupted save remain beside the key file.
		/// </summary>
		public static bool AllowedToCreateKeyFile(string keyFilePath)
		{
			return !LeftoverFiles(keyFilePath).Any();
		}

		private static string[] LeftoverFiles(string keyFilePath)
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(keyFilePath));
			string name = Path.GetFileName(keyFilePath);
			return Directory.GetFiles(dir, name + ".*." + TempExtension).Concat(Directory.GetFiles(dir, name + ".*." + BackupExtension)).ToArray();
		}

		private static string GetTempFileName(string path, string extension)
		{
			// Suffixes 0 to 99 are tried in order and the first free one is used. For example, if
			// keys.0.tmp exists, keys.1.tmp is chosen; once all 100 are taken, an IOException is
			// thrown.
			for (int i = 0; i < 100; i++)
			{
				string name = path + "." + i + "." + extension;
				if (!File.Exists(name))
					return name;
			}
			throw new IOException("No free file name for " + path + " with extension " + extension + ".");
		}

		/// <summary>
		/// Validates and writes the key file; false where a step failed (the files left behind keep the old or new keys).
		/// </summary>
		public bool Save(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				throw new ArgumentException("The path must not be empty.", nameof(path));
			// An invalid container throws here, before any file is touched, rather than returning
			// false.
			Validate();
			string text = ToString();
			string tempFile = GetTempFileName(path, TempExtension);
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				// WriteThrough together with Flush(true) pushes the bytes to disk before the file
				// is read back and moved.
				using (var stream = File.Create(tempFile, 4096, FileOptions.WriteThrough))
				{
					stream.Write(bytes, 0, bytes.Length);
					stream.Flush(true);
				}
				// A mismatch returns false and leaves the temp file behind, so
				// AllowedToCreateKeyFile returns false until it is removed.
				if (File.ReadAllText(tempFile, Encoding.UTF8) != text)
				{
					Logger.Error("Key file $ could not be written.", tempFile);
					return false;
				}
				// The old file must be moved aside first because File.Move fails when its target
				// exists. A free number keeps earlier backups from being overwritten.
				if (File.Exists(path))
					File.Move(path, GetTempFileName(path, BackupExtension));
				File.Move(tempFile, path);
				if (File.ReadAllText(path, Encoding.UTF8) != text)
				{
					Logger.Error("Key file $ could not be written.", path);
					return false;
				}
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				Logger.Exception("KeyContainer.Save " + path, ex);
				return false;
			}
			Logger.Info("Key file $ written.", path);
			// This also deletes leftovers from earlier interrupted saves. A file that cannot be
			// deleted only logs a warning, and Save still returns true.
			foreach (string file in LeftoverFiles(path))
			{
				try
				{
					File.Delete(file);
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
				{
					Logger.Warn("Could not delete $: $", file, ex.Message);
				}
			}
			return true;
		}

		/// <summary>
		/// What is known of a key without its bytes.
		/// </summary>
		public class KeyDescription
		{
			public KeyDescription(KeyMode mode, byte[] checksum = null, PassphraseKind? passphraseKind = null, Guid? id = null)
			{
				Mode = mode;
				Checksum = checksum;
				PassphraseKind = passphraseKind;
				Id = id;
			}

			public PassphraseKind? PassphraseKind { get; protected set; }

			public KeyMode Mode { get; protected set; }

			public byte[] Checksum { get; protected set; }

			public Guid? Id { get; protected set; }
		}

		public sealed class EncryptedKey : KeyDescription
		{
			public EncryptedKey(byte[] key, KeyMode mode, byte[] checksum = null, PassphraseKind? passphraseKind = null, Guid? id = null)
				: base(mode, checksum, passphraseKind, id)
			{
				Key = key;
			}

			public byte[] Key { get; private set; }
		}
	}
}
