/*
 * Holds the key file's contents in a SerializableKeyContainer and keeps direct references to its
 * four named entries (master, recovery, data encryption and recovery passphrase), so setters and
 * getters edit the same objects that get serialized. Set methods create or update entries through
 * SetKey, and the Encrypted properties turn the stored Base64 back into bytes wrapped in
 * EncryptedKey. Open and Parse build a container from text and always validate it. Save validates,
 * then WriteKeyFile replaces the file through a verified temporary copy and a backup move, each
 * step repeated by RetryWithValidation until its check passes.
 */
using KeyManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace RalviRio.Common.Security
{
    public sealed class KeyContainer
    {
        /// <summary>
        /// A container made by the public constructor reports 2; a parsed one reports whatever the
        /// file held.
        /// </summary>
        public int Version => _serializableKeyContainer.Version;

        public void SetMasterKey(byte[] key, KeyMode mode)
        {
            _masterKey = SetKey(ef.message_2887, key, mode);
        }

        public EncryptedKey EncryptedMasterKey
        {
            // Throws a NullReferenceException until SetMasterKey has run or a parsed file supplied
            // the entry, because _masterKey stays null. The same holds for the other Encrypted
            // getters and their fields.
            get { return new EncryptedKey(Convert.FromBase64String(_masterKey.Key), _masterKey.Mode); }
        }

        public Guid? MasterKeyId => _masterKey?.Id;

        public void SetRecoveryKey(byte[] key, KeyMode mode)
        {
            _recoveryKey = SetKey(ef.message_2850, key, mode);
        }

        public EncryptedKey EncryptedRecoveryKey
        {
            get { return new EncryptedKey(Convert.FromBase64String(_recoveryKey.Key), _recoveryKey.Mode); }
        }

        public void SetRecoveryKeyPassphrase(byte[] passphrase, KeyMode mode, PassphraseKind? passphraseKind, Guid? id = null)
        {
            _recoveryKeyPassphrase = SetKey(ef.message_2907, passphrase, mode, passphraseKind, id);
        }

        public KeyDescription PassphraseDescription
        {
            // Carries the mode, kind and Id but no key bytes and no checksum, so callers can
            // inspect the passphrase entry without reading its contents.
            get { return new KeyDescription(_recoveryKeyPassphrase.Mode, null, _recoveryKeyPassphrase.PassphraseKind, _recoveryKeyPassphrase.Id); }
        }

        public EncryptedKey EncryptedPassphrase
        {
            get { return new EncryptedKey(Convert.FromBase64String(_recoveryKeyPassphrase.Key), _recoveryKeyPassphrase.Mode, null, _recoveryKeyPassphrase.PassphraseKind, _recoveryKeyPassphrase.Id); }
        }

        private static byte[] TruncateKey(byte[] passphraseAsBytes)
        {
            // Caps the copy at 32 bytes: a 40-byte passphrase keeps its first 32 bytes, while a
            // 10-byte one is copied whole.
            var length = Math.Min(passphraseAsBytes.Length, 32);
            var result = new byte[length];
            Array.Copy(passphraseAsBytes, result, length);
            return result;
        }

        public void SetPassphrase(byte[] passphraseAsBytes)
        {
            // Writes the container-level Key rather than a named entry, and gives a fresh Id and
            // timestamp on every call, even when the passphrase is unchanged.
            _serializableKeyContainer.Key = Convert.ToBase64String(Keys.Encode(TruncateKey(passphraseAsBytes)));
            _serializableKeyContainer.Id = Guid.NewGuid();
            _serializableKeyContainer.Timestamp = DateTime.UtcNow;
        }

        public void SetEncryptionKey(byte[] key, byte[] checksum)
        {
            _encryptionKey = SetKey(ef.message_2930, key, KeyMode.MasterKey);
            // Must follow SetKey, because SetKey clears the checksum whenever it rewrites the
            // entry.
            _encryptionKey.Checksum = Convert.ToBase64String(checksum);
        }

        public EncryptedKey EncryptedEncryptionKey
        {
            get { return new EncryptedKey(Convert.FromBase64String(_encryptionKey.Key), _encryptionKey.Mode, Convert.FromBase64String(_encryptionKey.Checksum)); }
        }

        public byte[] EncryptionKeyChecksum
        {
            get { return Convert.FromBase64String(_encryptionKey.Checksum); }
        }

        public byte[] RecoveryKeyPassphrase
        {
            get { return Convert.FromBase64String(_recoveryKeyPassphrase.Key); }
        }

        /// <summary>
        /// Reuses the existing entry under this name, so the cached field and the dictionary always
        /// point at the same object. Nothing changes unless the Base64 key, mode, passphrase kind
        /// or an explicitly passed id differs. Calling SetMasterKey twice with the same bytes and
        /// mode therefore keeps the Id and timestamp, and EqualById still matches afterwards.
        /// </summary>
        private SerializableKeyContainer.SerializableKey SetKey(string name, byte[] key, KeyMode mode, PassphraseKind? passphraseKind = null, Guid? id = null)
        {
            var base64Key = Convert.ToBase64String(key);
            var containerKey = GetKey(name);

            if (containerKey == null)
            {
                containerKey = new SerializableKeyContainer.SerializableKey();
                _serializableKeyContainer.Keys.Add(name, containerKey);
            }

            if (base64Key != containerKey.Key || mode != containerKey.Mode || (passphraseKind != containerKey.PassphraseKind || (id.HasValue && id.Value != containerKey.Id)))
            {
                containerKey.Key = base64Key;
                // A changed entry gets the caller's id when one is given; otherwise it gets a new
                // random Id, which makes EqualById report a difference.
                containerKey.Id = id ?? Guid.NewGuid();
                containerKey.Timestamp = DateTime.UtcNow;
                containerKey.Mode = mode;
                containerKey.PassphraseKind = passphraseKind;
                containerKey.Checksum = null;
            }

            return containerKey;
        }

        private SerializableKeyContainer.SerializableKey GetKey(string name)
        {
            SerializableKeyContainer.SerializableKey serializableKey;
            // Returns null for a missing name, because TryGetValue leaves the out value at its
            // default.
            _serializableKeyContainer.Keys.TryGetValue(name, out serializableKey);
            return serializableKey;
        }

        public KeyContainer()
        {
            _serializableKeyContainer = new SerializableKeyContainer();
            _serializableKeyContainer.Version = 2;
            _serializableKeyContainer.Id = Guid.NewGuid();
            _serializableKeyContainer.Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Entries missing from the file leave their fields null. Parse catches this through
        /// Validate right after, but callers of this constructor get no such check.
        /// </summary>
        internal KeyContainer(SerializableKeyContainer keyContainer)
        {
            _serializableKeyContainer = keyContainer;
            _masterKey = GetKey(ef.message_2887);
            _recoveryKey = GetKey(ef.message_2850);
            _encryptionKey = GetKey(ef.message_2930);
            _recoveryKeyPassphrase = GetKey(ef.message_2907);
        }

        internal KeyContainer Copy()
        {
            return new KeyContainer(_serializableKeyContainer.Copy());
        }

        /// <summary>
        /// The flag is only passed to the serializable container. Every other check here runs in
        /// both modes: all four entries must exist, and the master key is checked for nothing
        /// beyond being present.
        /// </summary>
        private void Validate(bool validateX)
        {
            _serializableKeyContainer.Validate(validateX);

            if (_serializableKeyContainer.Keys.All((KeyValuePair<string, SerializableKeyContainer.SerializableKey> pair) => pair.Key != ef.message_2887)) throw new Exception(ef.message_2960);
            if (_serializableKeyContainer.Keys.All((KeyValuePair<string, SerializableKeyContainer.SerializableKey> pair) => pair.Key != ef.message_2930)) throw new Exception(ef.message_2991);
            if (_serializableKeyContainer.Keys.All((KeyValuePair<string, SerializableKeyContainer.SerializableKey> pair) => pair.Key != ef.message_2850)) throw new Exception(ef.message_3026);
            if (_serializableKeyContainer.Keys.All((KeyValuePair<string, SerializableKeyContainer.SerializableKey> pair) => pair.Key != ef.message_2907)) throw new Exception(ef.message_3062);

            var encryptionKey = _serializableKeyContainer.Keys[ef.message_2930];

            if (string.IsNullOrEmpty(encryptionKey.Checksum)) throw new Exception(ef.message_3083);
            if (encryptionKey.Mode != KeyMode.MasterKey) throw new Exception(ef.message_3141);

            var recoveryKey = _serializableKeyContainer.Keys[ef.message_2850];

            if (recoveryKey.Mode != KeyMode.Passphrase) throw new Exception(ef.message_3195);

            var passphrase = _serializableKeyContainer.Keys[ef.message_2907];

            // Rejects a missing kind and also any numeric value cast into PassphraseKind that
            // names no declared member.
            if (!passphrase.PassphraseKind.HasValue || !Enum.IsDefined(typeof (PassphraseKind), passphrase.PassphraseKind))
                throw new Exception(ef.message_3234);

            if (passphrase.Mode != KeyMode.DPAPI)
                throw new Exception(ef.message_3288);
        }

        public bool EqualById(KeyContainer keyContainer)
        {
            if (keyContainer == null) throw new ArgumentNullException(ef.message_3335);
            // Compares the version and the master, recovery and passphrase Ids; the encryption key
            // and the key bytes themselves are not compared. An entry that is null on both sides
            // counts as equal.
            return Version == keyContainer.Version && _masterKey?.Id == keyContainer._masterKey?.Id && _recoveryKey?.Id == keyContainer._recoveryKey?.Id && _recoveryKeyPassphrase?.Id == keyContainer._recoveryKeyPassphrase?.Id;
        }

        public static KeyContainer Open(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException(path);

            return Parse(File.ReadAllText(path));
        }

        public bool Save(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException(ef.message_3405);
            // Validates before writing, so a container lacking any of the four entries or the
            // encryption checksum throws instead of being saved.
            Validate(false);
            return WriteKeyFile(ToString(), path);
        }

        /// <summary>
        /// Writes a verified temporary file first, then moves any existing file to a backup name,
        /// then moves the temporary file into place and checks its text. Returning false at any
        /// step leaves the temporary or backup file on disk. If only the last move fails, the old
        /// contents survive only in the backup file.
        /// </summary>
        private static bool WriteKeyFile(string xmlString, string outputPath)
        {
            var tempKeyFile = GetTempFileName(outputPath, ef.message_3421);
            if (!RetryWithValidation(() => CreateAndWrite(tempKeyFile, xmlString), () => File.ReadAllText(tempKeyFile) == xmlString))
            {
                DebugLog.Error(ef.message_3435 + tempKeyFile + ef.message_3512, new object[0]);
                return false;
            }
            if (File.Exists(outputPath))
            {
                var backupKeyFile = GetTempFileName(outputPath, ef.message_3525);
                // An unreadable or invalid existing file is only logged; it is still moved to the
                // backup name and replaced.
                if (!IsValidKeyFile(outputPath))
                {
                    DebugLog.Warning(ef.message_3533 + outputPath + ef.message_3582, new object[0]);
                }
                if (!RetryWithValidation(() => File.Move(outputPath, backupKeyFile), () => File.Exists(backupKeyFile)))
                {
                    DebugLog.Error(ef.message_3589 + outputPath + ef.message_3638 + backupKeyFile + ef.message_3512, new object[0]);
                    return false;
                }
            }
            if (!RetryWithValidation(() => File.Move(tempKeyFile, outputPath), () => File.ReadAllText(outputPath) == xmlString))
            {
                DebugLog.Error(ef.message_3533 + tempKeyFile + ef.message_3638 + outputPath + ef.message_3512, new object[0]);
                return false;
            }
            DebugLog.Info(ef.message_3663 + outputPath + ef.message_3581, new object[0]);
            // Collects leftovers under the two suffix patterns in the target's folder. A failed
            // delete is only logged, so the save still returns true even though CanWriteKeyFile
            // may then report false.
            var keyFilesToDelete = Directory.GetFiles(Path.GetDirectoryName(outputPath), Path.GetFileName(outputPath) + ef.message_3692).Concat(Directory.GetFiles(Path.GetDirectoryName(outputPath), Path.GetFileName(outputPath) + ef.message_3701));
            foreach (var keyFile in keyFilesToDelete)
            {
                try
                {
                    File.Delete(keyFile);
                    continue;
                }
                catch
                {
                    DebugLog.Warning(ef.message_3710 + keyFile + ef.message_3724, new object[0]);
                    continue;
                }
            }
            return true;
        }

        public static bool CanWriteKeyFile(string keyFilePath)
        {
            // Returns false while any file matching either cleanup pattern from WriteKeyFile
            // remains, such as files left behind by an interrupted save.
            return !Directory.GetFiles(Path.GetDirectoryName(keyFilePath), Path.GetFileName(keyFilePath) + ef.message_3692).Any() && !Directory.GetFiles(Path.GetDirectoryName(keyFilePath), Path.GetFileName(keyFilePath) + ef.message_3701).Any();
        }

        private static bool RetryWithValidation(Action action, Func<bool> validationFunc)
        {
            var retries = 5;
            var shortInterval = 50;
            var longInterval = 3;
            var longIntervalMilliseconds = 500;
            if (action == null) throw new ArgumentNullException(ef.message_3737);
            if (validationFunc == null) throw new ArgumentNullException(ef.message_3747);
            // Makes at most 8 attempts. A failed attempt waits 50 ms during the first five tries
            // and 500 ms during the last three, so a step that never passes returns false after
            // about 5×50 + 3×500 = 1750 ms.
            for (var i = 0; i < retries + longInterval; i++)
            {
                try
                {
                    action();
                    if (validationFunc())
                    {
                        return true;
                    }
                }
                catch (Exception exception)
                {
                    // An exception from the action or from the check counts as a failed attempt
                    // and does not stop the loop.
                    DebugLog.WriteException(ef.message_3767, exception, ef.message_3813, 430);
                }
                Thread.Sleep((i < retries) ? shortInterval : longIntervalMilliseconds);
            }
            return false;
        }

        private static void CreateAndWrite(string path, string xmlString)
        {
            // Encoding.UTF8.GetBytes writes no byte order mark, so the bytes on disk are exactly
            // the encoded text that WriteKeyFile later compares.
            var utf8Bytes = Encoding.UTF8.GetBytes(xmlString);
            // File.Create truncates any existing file. WriteThrough together with Flush(true)
            // pushes the bytes to the disk before the read-back check runs.
            using (var fileStream = File.Create(path, 4096, FileOptions.WriteThrough))
            {
                fileStream.Write(utf8Bytes, 0, utf8Bytes.Length);
                fileStream.Flush(true);
                fileStream.SetLength(fileStream.Length);
            }
        }

        internal static KeyContainer Parse(string xmlString)
        {
            KeyContainer keyContainer;
            try
            {
                keyContainer = new KeyContainer(SerializableKeyContainer.Deserialize(xmlString));
            }
            catch (Newtonsoft.Json.JsonSerializationException jsonSerializationException)
            {
                // Only JSON serialization errors are wrapped here. Other parsing errors, and every
                // error raised by Validate, reach the caller unchanged.
                throw new Exception(ef.message_3864 + jsonSerializationException.Message);
            }
            keyContainer.Validate(true);
            return keyContainer;
        }

        public override string ToString()
        {
            return _serializableKeyContainer.ToString();
        }

        internal static string GetTempFileName(string outputPath, string extension)
        {
            // Tries suffix numbers 0 through 99 and returns the first name that does not yet
            // exist; the suffix is built from the loop index and the extension. It throws when all
            // 100 names are taken. The file is not created here, so the name is only free at the
            // time of the check.
            for (var i = 0; i < 100; i++)
            {
                var tempKeyFile = outputPath + string.Format(ef.message_2799, i, extension);
                if (!File.Exists(tempKeyFile))
                {
                    return tempKeyFile;
                }
            }
            throw new Exception(ef.message_3894 + extension + ef.message_3940);
        }

        internal static bool IsValidKeyFile(string keyFilePath)
        {
            string s = null;
            // Rereads the file on each attempt and counts a parse or validation exception as a
            // failed check. A bad file therefore returns false only after all 8 attempts and their
            // waits.
            return RetryWithValidation(() => s = File.ReadAllText(keyFilePath), delegate
            {
                try
                {
                    Parse(s);
                    return true;
                }
                catch
                {
                    return false;
                }
            });
        }

        private SerializableKeyContainer _serializableKeyContainer;

        private SerializableKeyContainer.SerializableKey _masterKey;

        private SerializableKeyContainer.SerializableKey _recoveryKey;

        private SerializableKeyContainer.SerializableKey _encryptionKey;

        private SerializableKeyContainer.SerializableKey _recoveryKeyPassphrase;

        /// <summary>
        /// Pairs the raw key bytes with the description fields. The setters are protected, so
        /// values are fixed once the constructor has run.
        /// </summary>
        public sealed class EncryptedKey : KeyDescription
        {
            public EncryptedKey(byte[] key, KeyMode mode, byte[] checksum = null, PassphraseKind? passphraseKind = null, Guid? id = null)
                : base(mode, checksum, passphraseKind, id)
            {
                Key = key;
            }

            public byte[] Key { get; protected set; }
        }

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
    }
}
