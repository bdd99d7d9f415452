/*
 * Keeps the key file that sits next to an archive database and gets the database's encryption key
 * out of it. The file, a KeyContainer, holds a master key stored according to its KeyMode (plain,
 * DPAPI, or AES under a password), the encryption key AES-encrypted under the master key with a
 * checksum, a recovery key that is the master key AES-encrypted under a passphrase, and that
 * passphrase, normally DPAPI-encrypted. FromKeyFile remembers the key file's path and the loaded
 * container. SetProductKey, SetPassword and SetRecoveryPassphrase change only memory, so they must
 * come before the calls that decrypt with those secrets. Every change to the loaded container is
 * made on a copy that is saved first and swapped in only on success, and KeyChanged is then raised
 * in most cases.
 */
using RalviRio.Common;
using RalviRio.Common.Security;
using RalviRio.Common.Util;
using System;
using System.Collections;
using System.Linq;

public sealed class KeyManager
{
  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  public class KeyRecoveryException : Exception
  {

    public KeyRecoveryException()
    {
      return;
    }

    public KeyRecoveryException(string message) : base(message)
    {
      return;
    }
  }

  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  public class KeyManagementException : Exception
  {

    public KeyManagementException()
    {
      return;
    }

    public KeyManagementException(string message) : base(message)
    {
      return;
    }
  }

  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  public class KeyFileWriteException : Exception
  {

    public KeyFileWriteException()
    {
      return;
    }

    public KeyFileWriteException(string message) : base(message)
    {
      return;
    }

    /// <summary>
    /// The one factory every failed Save in this class throws through, so the message always names
    /// the path that could not be written.
    /// </summary>
    public static KeyFileWriteException WriteFailed(string path)
    {
      return new KeyFileWriteException("Could not write key file " + path + ".");
    }
  }

  /// <summary>The file group's key file can't be used (ArchiveFileGroupManager: no key file data, master key unknown).</summary>
  public class KeyFileException : Exception
  {
    public KeyFileException()
    {
    }

    public KeyFileException(string message) : base(message)
    {
    }
  }

  /// <summary>
  /// Derives from KeyFileException, so a handler for KeyFileException also catches this one.
  /// </summary>
  public class KeyFileException2 : KeyFileException
  {
    public KeyFileException2(string message) : base(message)
    {
    }
  }

  /// <summary>The encryption key for the plugin couldn't be refreshed.</summary>
  public class PluginKeyException : Exception
  {
    public PluginKeyException(string message) : base(message)
    {
    }
  }

  public class KeyCrypto
  {
    /// <summary>
    /// The result is laid out as salt (16 bytes), IV (16 bytes), then the ciphertext of salt plus
    /// data. Salt and IV are fresh random bytes on each call, so the same key and data never give
    /// the same output. With the default PKCS7 padding, 32 bytes of data become 48 bytes of
    /// plaintext and 64 of ciphertext, for 96 bytes in all.
    /// </summary>
    public static byte[] EncryptAES(byte[] key, byte[] data)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }
      else if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      byte[] salt = GetRandomBytes(SaltLength);
      byte[] iv = GetRandomBytes(ivLength);

      // The AES key comes from the caller's key and the salt through CryptoUtil, so the key may be
      // any length, such as passphrase or password bytes. Only the local variable is replaced; the
      // caller's array is left alone.
      key = GetDerivedKey(key, salt);

      byte[] result;

      using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
      {
        ms.Write(salt, 0, SaltLength);
        ms.Write(iv, 0, ivLength);
        using (System.Security.Cryptography.CryptoStream cs = CreateCryptoStream(ms, System.Security.Cryptography.CryptoStreamMode.Write, key, iv))
        {
          // The salt is also encrypted in front of the data, so DecryptAES can tell a wrong key by
          // comparing the decrypted prefix with the salt stored in clear.
          cs.Write(salt, 0, SaltLength);
          cs.Write(data, 0, data.Length);
          // FlushFinalBlock writes the last padded block into the memory stream, so ToArray must
          // come after it or the result would be cut short.
          cs.FlushFinalBlock();
          result = ms.ToArray();
        }
      }

      return result;
    }

    public static byte[] DecryptAES(byte[] key, byte[] data)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }
      else if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      // This is the ciphertext length, which is longer than the plaintext by the padding. For a
      // 96-byte input the buffer gets 64 bytes, 48 are actually read, and the resize at the next
      // step trims it to those 48.
      int decryptedLength = data.Length - SaltLength - ivLength;
      byte[] salt = new byte[SaltLength];
      System.Array.Copy(data, salt, SaltLength);
      byte[] iv = new byte[ivLength];
      System.Array.Copy(data, SaltLength, iv, 0, ivLength);

      key = GetDerivedKey(key, salt);

      byte[] decrypted = new byte[decryptedLength];
      using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data, SaltLength + ivLength, decryptedLength))
      using (System.Security.Cryptography.CryptoStream cs = CreateCryptoStream(ms, System.Security.Cryptography.CryptoStreamMode.Read, key, iv))
      {
        int decryptedBytesRead = StreamCopier.ReadAsMuchAsPossible(cs, decrypted, 0, decryptedLength);
        Array.Resize(ref decrypted, decryptedBytesRead);
      }

      // A wrong key usually fails already on the padding with a CryptographicException. This check
      // also rejects a wrong key whose padding happened to look valid, and TryDecryptAES turns
      // both cases into false.
      if (!ArrayHelper.StartsWith(decrypted, salt, null))
      {
        throw new System.Security.Cryptography.CryptographicException("Wrong decrypted salt!");
      }

      // Strips the salt prefix; what is left is the data that EncryptAES was given.
      byte[] result = new byte[decrypted.Length - salt.Length];
      Array.Copy(decrypted, salt.Length, result, 0, result.Length);

      return result;
    }

    internal static byte[] EncryptDPAPI(byte[] data)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }
      else
      {
        // LocalMachine scope ties the result to this machine, and any account on it can unprotect
        // it. Entropy must be the same when unprotecting, which DecryptDPAPI ensures by using the
        // same static field.
        byte[] result = System.Security.Cryptography.ProtectedData.Protect(data, Entropy, System.Security.Cryptography.DataProtectionScope.LocalMachine);

        return result;
      }
    }

    internal static byte[] DecryptDPAPI(byte[] data)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }
      else
      {
        byte[] result = System.Security.Cryptography.ProtectedData.Unprotect(data, Entropy, System.Security.Cryptography.DataProtectionScope.LocalMachine);

        return result;
      }
    }

    /// <summary>
    /// Only a CryptographicException becomes false; null arguments and any other exception still
    /// reach the caller.
    /// </summary>
    public static bool TryDecryptAES(byte[] key, byte[] data, out byte[] decrypted)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }
      else if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      try
      {
        decrypted = DecryptAES(key, data);
        return true;
      }
      catch (System.Security.Cryptography.CryptographicException)
      {
        decrypted = null;
        return false;
      }
    }

    /// <summary>
    /// Same pattern as TryDecryptAES, but for DPAPI: only a CryptographicException from
    /// DecryptDPAPI becomes false.
    /// </summary>
    public static bool TryDecryptDPAPI(byte[] data, out byte[] decrypted)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      try
      {
        decrypted = DecryptDPAPI(data);
        return true;
      }
      catch (System.Security.Cryptography.CryptographicException)
      {
        decrypted = null;
        return false;
      }
    }

    /// <summary>
    /// The IV must be exactly 16 bytes; the key is always the 32-byte derived key, because both
    /// callers pass it through GetDerivedKey.
    /// </summary>
    private static System.Security.Cryptography.CryptoStream CreateCryptoStream(System.IO.Stream stream, System.Security.Cryptography.CryptoStreamMode mode, byte[] key, byte[] iv)
    {
      if (stream == null)
      {
        throw new ArgumentNullException("stream");
      }
      else if (key == null)
      {
        throw new ArgumentNullException("key");
      }
      else if (iv == null)
      {
        throw new ArgumentNullException("iv");
      }
      else if (iv.Length != ivLength)
      {
        throw new ArgumentOutOfRangeException("iv");
      }

      System.Security.Cryptography.ICryptoTransform crypt;

      // The transform is created before the Aes object is disposed, and the returned CryptoStream
      // wraps the transform together with the stream.
      using (var aes = System.Security.Cryptography.Aes.Create())
      {
        aes.Key = key;
        aes.IV = iv;
        if (mode == System.Security.Cryptography.CryptoStreamMode.Write)
        {
          crypt = aes.CreateEncryptor();
        }
        else
        {
          crypt = aes.CreateDecryptor();
        }
      }

      return new System.Security.Cryptography.CryptoStream(stream, crypt, mode);
    }
  }

  /// <summary>
  /// Passphrase layout, set in the static constructor: 3 random bytes per group, 5 groups, and 6
  /// letters per group.
  /// </summary>
  private static readonly int passphraseBytesPerGroup;
  private static readonly int passphraseGroupCount;
  private static readonly int passphraseGroupSize;
  /// <summary>
  /// The in-memory copy of the key file at path. It is replaced only after a new version has been
  /// saved to path.
  /// </summary>
  private KeyContainer keyContainer;
  private string path;

  /// <summary>
  /// Raised after the managed key file has been rewritten and the new container swapped in;
  /// RefreshEncryptionKeyForPlugin passes on raising it.
  /// </summary>
  public EventHandler KeyChanged;

  public static int PassphraseLength
  {
    // Groups of 6 letters joined by single dashes: 6 * 5 + (5 - 1) = 34 characters.
    get { return passphraseGroupSize * passphraseGroupCount + (passphraseGroupCount - 1); }
  }

  /// <summary>
  /// Returns the plaintext key for the entry's mode and throws a CryptographicException when a key
  /// does not fit. Password mode uses the in-memory password, while Passphrase and MasterKey modes
  /// first decrypt the container's passphrase or master key entry by recursion.
  /// </summary>
  internal byte[] Decrypt(KeyContainer.EncryptedKey key)
  {
    if (key == null)
    {
      throw new ArgumentNullException(nameof(key));
    }

    switch (key.Mode)
    {
      case KeyMode.Unprotected:
        return key.Key;

      case KeyMode.DPAPI:
        return KeyCrypto.DecryptDPAPI(key.Key);

      case KeyMode.Password:
        return KeyCrypto.DecryptAES(password, key.Key);

      case KeyMode.Passphrase:
        // The passphrase entry, normally stored with DPAPI, is decrypted first, and its bytes are
        // then the AES key for this entry. A recovery key entry opened this way yields the master
        // key.
        var passphraseEncryptedKey = keyContainer.EncryptedPassphrase;
        return KeyCrypto.DecryptAES(Decrypt(passphraseEncryptedKey), key.Key);

      case KeyMode.MasterKey:
        return KeyCrypto.DecryptAES(Decrypt(keyContainer.EncryptedMasterKey), key.Key);

      default:
        throw new ArgumentException(string.Format("Unknown KeyMode {0}", key.Mode));
    }
  }

  /// <summary>
  /// Follows Decrypt but reports crypto failures as false; an unknown mode still throws.
  /// </summary>
  internal bool TryDecrypt(KeyContainer.EncryptedKey key, out byte[] decrypted)
  {
    if (key == null)
    {
      throw new ArgumentNullException(nameof(key));
    }

    switch (key.Mode)
    {
      case KeyMode.Unprotected:
        decrypted = key.Key;
        return true;

      case KeyMode.DPAPI:
        return KeyCrypto.TryDecryptDPAPI(key.Key, out decrypted);

      case KeyMode.Password:
        return KeyCrypto.TryDecryptAES(password, key.Key, out decrypted);

      case KeyMode.Passphrase:
        var passphraseEncryptedKey = keyContainer.EncryptedPassphrase;
        if (TryDecrypt(passphraseEncryptedKey, out var passphraseBytes) && KeyCrypto.TryDecryptAES(passphraseBytes, key.Key, out decrypted))
        {
          return true;
        }
        // When the stored passphrase is missing or does not open the entry, the recovery
        // passphrase from SetRecoveryPassphrase is tried directly as the AES key. The empty array
        // left by a null or empty input counts as none.
        if (recoveryPassphrase != null && recoveryPassphrase.Length > 0)
        {
          return KeyCrypto.TryDecryptAES(recoveryPassphrase, key.Key, out decrypted);
        }
        decrypted = null;
        return false;

      case KeyMode.MasterKey:
        if (TryDecrypt(keyContainer.EncryptedMasterKey, out var masterKeyBytes))
        {
          return KeyCrypto.TryDecryptAES(masterKeyBytes, key.Key, out decrypted);
        }
        else
        {
          decrypted = null;
          return false;
        }

      default:
        throw new ArgumentException(string.Format("Unknown KeyMode {0}", key.Mode));
    }
  }

  /// <summary>
  /// Makes a recovery passphrase from 15 random bytes. Each byte yields two letters, high nibble
  /// first and then low nibble, and the letters are arranged in 5 groups of 6 separated by dashes,
  /// 34 characters in all.
  /// </summary>
  public static string GeneratePassphrase()
  {
    // Exactly 16 letters, so any nibble from 0 to 15 picks one.
    char[] letters = new char[] { 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'k', 'l', 'm', 'n', 'p', 'r', 's', 't' };
    byte[] randomBytes = CryptoUtil.GetRandomBytes(passphraseBytesPerGroup * passphraseGroupCount);
    char[] passphraseChars = new char[PassphraseLength];

    bool isFirst = true;
    for (int group = 0; group < passphraseGroupCount; group++)
    {
      int groupOffset = group * (passphraseGroupSize + 1);
      for (int i = groupOffset; i < groupOffset + passphraseGroupSize; i++)
      {
        // Subtracting the group number skips the dashes placed before position i. Example: group 1
        // starts at position 7, so positions 7 and 8 both map to byte (7 - 1) / 2 = 3, giving its
        // high and low nibble. Because each group has an even number of letters, isFirst is true
        // again at the start of every group.
        int index = (i - group) / 2;
        passphraseChars[i] = isFirst ? letters[randomBytes[index] / 16] : letters[randomBytes[index] % 16];
        isFirst = !isFirst;
      }

      // No dash follows the last group, which keeps the total at PassphraseLength.
      if (group < passphraseGroupCount - 1)
      {
        passphraseChars[groupOffset + passphraseGroupSize] = '-';
      }
    }

    string passphrase = new string(passphraseChars);

    return passphrase;
  }

  /// <summary>
  /// ChecksumInitValue is the UTF-8 form of the hex digit of x mod 16 for x from 0 to 31, that is,
  /// 32 bytes. Entropy is 16 hex digits counting down from f to 0. initialMasterKeyMode is set last
  /// and throws for an unknown product type, which makes the whole class unusable, so
  /// ProductInfo.ProductType must be set before KeyManager is first touched.
  /// </summary>
  static KeyManager()
  {
    passphraseBytesPerGroup = 3;
    passphraseGroupCount = 5;
    passphraseGroupSize = passphraseBytesPerGroup * 2;
    ChecksumInitValue = System.Text.Encoding.UTF8.GetBytes(string.Join("", System.Linq.Enumerable.Range(0, KeyLength).Select(x => Convert.ToString(x % 16, 16))));
    Entropy = System.Text.Encoding.UTF8.GetBytes(string.Join("", System.Linq.Enumerable.Range(0, 16).Select(x => Convert.ToString(16 - 1 - x, 16))));
    initialMasterKeyMode = GetInitialMasterKeyMode();
  }

  private static KeyMode GetInitialMasterKeyMode()
  {
    // Server stores new master keys with DPAPI; the service provider edition and Home store them
    // unprotected.
    switch (ProductInfo.ProductType)
    {
      case RalviRio.Common.Types.ProductType.Server:
        return KeyMode.DPAPI;
      case RalviRio.Common.Types.ProductType.ServiceProviderEdition:
        return KeyMode.Unprotected;
      case RalviRio.Common.Types.ProductType.Home:
        return KeyMode.Unprotected;
      case RalviRio.Common.Types.ProductType.Unknown:
      default:
        throw new Exception("Unknown ProductType or ProductType hasn't been initialized.");
    }
  }

  /// <summary>
  /// Only Unprotected, DPAPI and Password can be used for a master key here. Password mode needs a
  /// non-empty in-memory password, and any other mode throws.
  /// </summary>
  private byte[] EncryptNewMasterKey(KeyMode masterKeyMode, byte[] unencryptedMasterKey)
  {
    byte[] encryptedMasterKey;

    switch (masterKeyMode)
    {
      case KeyMode.Unprotected:
        encryptedMasterKey = unencryptedMasterKey;
        break;
      case KeyMode.DPAPI:
        encryptedMasterKey = KeyCrypto.EncryptDPAPI(unencryptedMasterKey);
        break;
      case KeyMode.Password:
        if (password == null || password.Length == 0)
        {
          throw new Exception("password is missing.");
        }
        encryptedMasterKey = KeyCrypto.EncryptAES(password, unencryptedMasterKey);
        break;
      default:
        throw new Exception("masterKeyMode hasn't been initialized.");
    }

    return encryptedMasterKey;
  }

  /// <summary>
  /// Replaces the master key with a fresh random one while keeping the same encryption key. The
  /// encryption key and its checksum are re-encrypted under the new master key, and the recovery
  /// key is rebuilt under the passphrase, or under the product key when the passphrase can no
  /// longer be read.
  /// </summary>
  public void RenewMasterKey()
  {
    Logger.Info("Renewing master key.");

    var decryptedMasterKey = Decrypt(keyContainer.EncryptedMasterKey);

    byte[] encryptionKey;
    KeyMode masterKeyMode;
    // Checks with the checksum that the current master key really opens the encryption key before
    // anything is replaced; a master key that merely decrypts without error is not enough.
    if (!KeyCrypto.TryDecryptAES(decryptedMasterKey, keyContainer.EncryptedEncryptionKey.Key, out encryptionKey) || !IsCorrectEncryptionKey(encryptionKey, keyContainer.EncryptionKeyChecksum))
    {
      throw new Exception("Can't decrypt encryption key.");
    }
    else
    {
      // The new masterkey gets the same 'masterKeyMode' (if possible).
      masterKeyMode = keyContainer.EncryptedMasterKey.Mode;

      // Built from scratch, so entries not set below are not carried over from the old container;
      // a container without a recovery key gets none.
      var newKeyContainer = new KeyContainer();

      // Generate new master key ...
      var masterKey = GetRandomBytes(KeyLength);

      // ... and encrypt it with the gathered masterKeyMode using the method EncryptNewMasterKey.
      var encryptedMasterkey = EncryptNewMasterKey(masterKeyMode, masterKey);
      newKeyContainer.SetEncryptedMasterKey(encryptedMasterkey, masterKeyMode);

      // Encrypt the decrypted encryption key using the new master key.
      newKeyContainer.SetEncryptedEncryptionKey(KeyCrypto.EncryptAES(masterKey, encryptionKey), KeyCrypto.EncryptAES(encryptionKey, ChecksumInitValue));
      // Update key file for RalviRio Server plug-in
      // (transitional until database plug-in reads the key from the key key actually)
      newKeyContainer.SetEncryptionKeyForPlugin(encryptionKey);

      if (keyContainer?.EncryptedRecoveryKey != null)
      {
        // Now the passphrase.
        if (keyContainer?.EncryptedPassphrase != null)
        {
          if (TryDecrypt(keyContainer.EncryptedPassphrase, out var passphraseBytes))
          {
            var passphraseKind = GetPassphraseKind();
            var prevPassphrase = keyContainer.EncryptedPassphrase;
            // The passphrase entry is copied unchanged, with its kind and Id. Only the recovery
            // key changes, so the same passphrase now opens the new master key.
            newKeyContainer.SetEncryptedPassphrase(prevPassphrase.Key, prevPassphrase.Mode, prevPassphrase.PassphraseKind, prevPassphrase.Id);
            newKeyContainer.SetEncryptedRecoveryKey(KeyCrypto.EncryptAES(passphraseBytes, masterKey), keyContainer.EncryptedRecoveryKey.Mode);
          }
          else
          {
            // The product key is accepted only if it opens the old recovery key. It is then stored
            // as the passphrase with kind ProductKey.
            if (productKey != null && IsCorrectPassphrase(productKey))
            {
              Logger.Warn("Recovery Key restored using the product key.");
              newKeyContainer.SetEncryptedPassphrase(KeyCrypto.EncryptDPAPI(productKey), KeyMode.DPAPI, PassphraseKind.ProductKey);
              newKeyContainer.SetEncryptedRecoveryKey(KeyCrypto.EncryptAES(productKey, masterKey), keyContainer.EncryptedRecoveryKey.Mode);
            }
            else
            {
              throw new Exception(RalviRio.Common.SR.KeyManagementRenewMasterKeyPassphraseError);
            }
          }
        }
      }

      // If saving fails, the old container stays in memory and the exception is thrown.
      if (newKeyContainer.Save(path))
      {
        keyContainer = newKeyContainer;
        KeyChanged?.Invoke(this, EventArgs.Empty);
      }
      else
      {
        throw KeyFileWriteException.WriteFailed(path);
      }
    }
  }

  public bool MasterKeyNeedsRecovery()
  {
    bool needsRecovery;
    byte[] masterKeyBytes;

    // True when the master key cannot be decrypted in its stored mode, for example a Password-mode
    // key with no or a wrong in-memory password, or a DPAPI key this machine cannot unprotect.
    needsRecovery = !TryDecrypt(keyContainer.EncryptedMasterKey, out masterKeyBytes);

    return needsRecovery;
  }

  /// <summary>
  /// Uses the passphrase to open the recovery key and so get the master key back, then stores that
  /// master key again under its old mode and saves the passphrase with DPAPI. It returns true at
  /// once if the master key is already readable, and false for a wrong passphrase or a failed
  /// write.
  /// </summary>
  public bool RecoverMasterKey(string passphrase)
  {
    byte[] encryptionKey, decryptedMasterKey;
    KeyMode masterKeyMode;
    byte[] passphraseBytes;

    if (TryDecrypt(keyContainer.EncryptedMasterKey, out decryptedMasterKey))
    {
      // Master key can be decrypted. Nothing to do here.
      return true;
    }

    // The new masterkey gets the same 'masterKeyMode' (if possible).
    masterKeyMode = keyContainer.EncryptedMasterKey.Mode;

    // A null passphrase throws here, because Encoding.GetBytes rejects null.
    passphraseBytes = System.Text.Encoding.UTF8.GetBytes(passphrase);

    // Try to decrypt Recoverykey
    byte[] masterKey;
    if (!KeyCrypto.TryDecryptAES(passphraseBytes, keyContainer.EncryptedRecoveryKey.Key, out masterKey))
    {
      return false;
    }

    // A master key that decrypts but does not open the encryption key, as checked through the
    // checksum, throws instead of returning false.
    if (!KeyCrypto.TryDecryptAES(masterKey, keyContainer.EncryptedEncryptionKey.Key, out encryptionKey) || !IsCorrectEncryptionKey(encryptionKey, keyContainer.EncryptionKeyChecksum))
    {
      throw new Exception(RalviRio.Common.SR.EncryptionKeyRecoveryFailed);
    }

    // In Password mode this needs the in-memory password, otherwise it throws.
    var encryptedMasterkey = EncryptNewMasterKey(masterKeyMode, masterKey);

    try
    {
      ChangeKeyContainer((container) =>
      {
        container.SetEncryptedMasterKey(encryptedMasterkey, masterKeyMode);
        // Storing the passphrase with DPAPI makes later Passphrase-mode decrypts work without
        // asking the user again; the passphrase kind and Id are kept.
        container.SetEncryptedPassphrase(KeyCrypto.EncryptDPAPI(passphraseBytes), KeyMode.DPAPI, GetPassphraseKind(), container.EncryptedPassphrase.Id);
      });
    }
    catch (KeyFileWriteException)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// The key file path is derived from the database path, for example a store named store.msstore
  /// gets store.key, and the container is loaded at once.
  /// </summary>
  public static KeyManager FromKeyFile(string fullDatabasePath)
  {
    KeyManager result = new KeyManager();
    result.path = KeyManager.KeyPathFromDatabasePath(fullDatabasePath);
    result.keyContainer = KeyContainer.Load(result.path);
    return result;
  }

  private const int saltLength = 16;
  private const int ivLength = 16;
  internal const int KeyLength = 32;
  /// <summary>
  /// Product key and password start as empty arrays, not null, so the length checks elsewhere treat
  /// them as not set.
  /// </summary>
  private byte[] productKey = new byte[0];
  private byte[] password = new byte[0];
  internal static readonly byte[] ChecksumInitValue;
  internal static readonly byte[] Entropy;
  private static KeyMode initialMasterKeyMode;

  private KeyManager()
  {
    return;
  }

  /// <summary>
  /// Writes a brand-new key file for a database and touches no instance. Both the master key and
  /// the encryption key are fresh random 32-byte values.
  /// </summary>
  public static void CreateNewArchiveKeyFile(string fullDatabasePath, PassphraseKind kind, byte[] passphrase)
  {
    if (string.IsNullOrWhiteSpace(fullDatabasePath))
    {
      throw new ArgumentException(nameof(fullDatabasePath));
    }
    if (!Enum.IsDefined(typeof(PassphraseKind), kind))
    {
      throw new ArgumentOutOfRangeException(nameof(kind));
    }
    if (passphrase == null)
    {
      throw new ArgumentNullException(nameof(passphrase));
    }
    if (passphrase.Length == 0)
    {
      throw new ArgumentOutOfRangeException(nameof(passphrase));
    }
    if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(fullDatabasePath)))
    {
      throw new System.IO.DirectoryNotFoundException(System.IO.Path.GetDirectoryName(fullDatabasePath));
    }

    string keyPath = KeyPathFromDatabasePath(fullDatabasePath);
    // Never overwrites an existing key file, and refuses while leftover bak or tmp files remain,
    // as judged by AllowedToCreateKeyFile.
    if (System.IO.File.Exists(keyPath))
    {
      throw new System.IO.IOException(keyPath + " already exists.");
    }
    if (!KeyContainer.AllowedToCreateKeyFile(keyPath))
    {
      throw new System.IO.IOException("Not allowed to create " + keyPath + " due to residual bak or tmp files.");
    }

    var masterKey = GetRandomBytes(KeyLength);
    var encryptionKey = GetRandomBytes(KeyLength);

    var kc = new KeyContainer();
    // The mode comes from the product type, so a new file never starts in Password mode; a
    // password can be added later through InitializePasswordProtection.
    switch (initialMasterKeyMode)
    {
      case KeyMode.Unprotected:
        kc.SetEncryptedMasterKey(masterKey, KeyMode.Unprotected);
        break;
      case KeyMode.DPAPI:
        kc.SetEncryptedMasterKey(KeyCrypto.EncryptDPAPI(masterKey), KeyMode.DPAPI);
        break;
      case KeyMode.MasterKey: // Doesn't make sense
      default:
        throw new Exception(string.Format("Mode {0} for MasterKey is not allowed.", initialMasterKeyMode));
    }

    // Recovery key = master key under the passphrase, and the passphrase itself is stored with
    // DPAPI, so the machine can open the recovery key without the user.
    kc.SetEncryptedRecoveryKey(KeyCrypto.EncryptAES(passphrase, masterKey), KeyMode.Passphrase);
    kc.SetEncryptedPassphrase(KeyCrypto.EncryptDPAPI(passphrase), KeyMode.DPAPI, kind);
    // The checksum is ChecksumInitValue encrypted under the encryption key; IsCorrectEncryptionKey
    // later decrypts it to confirm that a candidate key is right.
    kc.SetEncryptedEncryptionKey(KeyCrypto.EncryptAES(masterKey, encryptionKey), KeyCrypto.EncryptAES(encryptionKey, ChecksumInitValue));
    kc.SetEncryptionKeyForPlugin(encryptionKey);

    if (!kc.Save(keyPath))
    {
      throw KeyFileWriteException.WriteFailed(keyPath);
    }
  }

  /// <summary>
  /// Writes a key file for another database that shares this file's master key, recovery key and
  /// passphrase entries but holds the given encryption key. The master key must be decryptable, or
  /// Decrypt throws.
  /// </summary>
  public void CreateDerivedKeyFile(string fullDatabasePath, byte[] encryptionKey)
  {
    if (string.IsNullOrWhiteSpace(fullDatabasePath))
    {
      throw new ArgumentException(nameof(fullDatabasePath));
    }
    if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(fullDatabasePath)))
    {
      throw new System.IO.DirectoryNotFoundException(System.IO.Path.GetDirectoryName(fullDatabasePath));
    }

    string keyPath = KeyPathFromDatabasePath(fullDatabasePath);
    if (!KeyContainer.AllowedToCreateKeyFile(keyPath))
    {
      throw new System.IO.IOException("Not allowed to create " + keyPath + " due to residual bak or tmp files.");
    }

    // The round trip through text gives a separate container object, so changing it does not touch
    // the loaded one.
    var kc = KeyContainer.FromString(keyContainer.ToString());

    var masterKey = Decrypt(keyContainer.EncryptedMasterKey);
    kc.SetEncryptedEncryptionKey(KeyCrypto.EncryptAES(masterKey, encryptionKey), KeyCrypto.EncryptAES(encryptionKey, ChecksumInitValue));
    // Update key file for RalviRio Server plug-in
    // (transitional until database plug-in reads the key from the key key actually)
    kc.SetEncryptionKeyForPlugin(encryptionKey);

    if (!kc.Save(keyPath))
    {
      throw KeyFileWriteException.WriteFailed(keyPath);
    }
  }

  /// <summary>
  /// Gives the derived database its own fresh 32-byte encryption key.
  /// </summary>
  public void CreateDerivedKeyFile(string fullDatabasePath)
  {
    // Create a key file - use another random encryption key for derived backup archives...
    CreateDerivedKeyFile(fullDatabasePath, GetRandomBytes(KeyLength));
  }

  /// <summary>
  /// Rewrites only the plugin's copy of the encryption key, without raising KeyChanged; the
  /// encryption key must be decryptable in its stored mode.
  /// </summary>
  public void RefreshEncryptionKeyForPlugin()
  {
    ChangeKeyContainer((container) =>
    {
      container.SetEncryptionKeyForPlugin(DecryptedEncryptionKey);
    }, raiseKeyChangedEvent: false);
  }

  public bool UsesProductKeyAsPassphrase()
  {
    return GetPassphraseKind() == PassphraseKind.ProductKey;
  }

  private PassphraseKind? GetPassphraseKind()
  {
    // Null when there is no container or no passphrase entry.
    return keyContainer?.EncryptedPassphrase?.PassphraseKind;
  }

  public string GetMasterKeyId()
  {
    // The "D" format is the 36-character form with hyphens; null when the container has no master
    // key Id.
    return keyContainer?.MasterKeyId?.ToString("D");
  }

  public string GetPassphraseId()
  {
    return keyContainer.EncryptedPassphrase.Id?.ToString("D");
  }

  private byte[] recoveryPassphrase;

  /// <summary>
  /// Only memory changes. A null or empty input leaves an empty array, which the Passphrase branch
  /// of TryDecrypt treats as no recovery passphrase.
  /// </summary>
  public void SetRecoveryPassphrase(string passphrase)
  {
    if (!string.IsNullOrEmpty(passphrase))
    {
      recoveryPassphrase = System.Text.Encoding.UTF8.GetBytes(passphrase);
    }
    else
    {
      recoveryPassphrase = new byte[0];
    }
  }

  public bool IsCorrectPassphrase(string passphrase)
  {
    return IsCorrectPassphrase(System.Text.Encoding.UTF8.GetBytes(passphrase));
  }

  /// <summary>
  /// True when the bytes open the recovery key, which includes passing the salt check in
  /// DecryptAES.
  /// </summary>
  private bool IsCorrectPassphrase(byte[] passphrase)
  {
    byte[] masterKey;
    return KeyCrypto.TryDecryptAES(passphrase, keyContainer.EncryptedRecoveryKey.Key, out masterKey);
  }

  private Guid? reservedPassphraseId;

  /// <summary>
  /// The reserved Id is written by the next ChangePassphrase and cleared when it ends, whether it
  /// succeeds or fails, so it must be reserved again before each change.
  /// </summary>
  public Guid ReservePassphraseId()
  {
    reservedPassphraseId = Guid.NewGuid();
    return reservedPassphraseId.Value;
  }

  public void DiscardReservedPassphraseId()
  {
    reservedPassphraseId = null;
  }

  public void ChangePassphrase(string passphrase, string oldPassphrase)
  {
    try
    {
      byte[] masterKey;

      // Without a recovery key the master key is read in its stored mode, and the old passphrase
      // is not checked at all.
      if (keyContainer?.EncryptedRecoveryKey?.Key == null)
      {
        // In ServiceProvider environments passphrase protection is disabled.
        // Therefore, we can't decrypt by passphrase, but have to decrypt
        // the master key according to its stored mode.
        if (!TryDecrypt(keyContainer.EncryptedMasterKey, out masterKey))
        {
          throw new Exception("masterkey can't be determined.");
        }
      }
      else
      {
        if (string.IsNullOrEmpty(oldPassphrase))
        {
          throw new ArgumentNullException(nameof(oldPassphrase));
        }

        // With a recovery key, the old passphrase must open it; otherwise a user error is thrown.
        if (!KeyCrypto.TryDecryptAES(System.Text.Encoding.UTF8.GetBytes(oldPassphrase), keyContainer.EncryptedRecoveryKey.Key, out masterKey))
        {
          throw new RalviRio.Common.Interfaces.UserErrorException(RalviRio.Common.SR.KeyManagementWrongRecoveryKey);
        }
      }

      byte[] newPassphrase;
      PassphraseKind kind;

      // An empty new passphrase means the in-memory product key becomes the passphrase, with kind
      // ProductKey.
      if (!string.IsNullOrEmpty(passphrase))
      {
        newPassphrase = System.Text.Encoding.UTF8.GetBytes(passphrase);
        kind = PassphraseKind.Untyped;
      }
      else
      {
        newPassphrase = productKey;
        kind = PassphraseKind.ProductKey;
      }

      if (newPassphrase == null || newPassphrase.Length == 0)
      {
        throw new ArgumentException("Neither a new passphrase was specified nor a productkey.");
      }

      ChangeKeyContainer((container) =>
      {
        // The Id is the one from ReservePassphraseId, or null when none was reserved.
        container.SetEncryptedPassphrase(KeyCrypto.EncryptDPAPI(newPassphrase), KeyMode.DPAPI, kind, reservedPassphraseId);
        container.SetEncryptedRecoveryKey(KeyCrypto.EncryptAES(newPassphrase, masterKey), KeyMode.Passphrase);
      });
    }
    finally
    {
      // Runs even after a failure, so a retry must reserve an Id again.
      DiscardReservedPassphraseId();
    }
  }

  public string GetProductKey()
  {
    // Empty string when no product key has been set.
    if (productKey == null || productKey.Length == 0)
    {
      return string.Empty;
    }
    return System.Text.Encoding.UTF8.GetString(productKey);
  }

  /// <summary>
  /// Only the in-memory product key changes, not the key file.
  /// </summary>
  public void SetProductKey(string value)
  {
    if (value == null)
    {
      throw new ArgumentNullException(nameof(value));
    }
    if (value.Length == 0)
    {
      throw new ArgumentOutOfRangeException(nameof(value));
    }

    productKey = System.Text.Encoding.UTF8.GetBytes(value);
  }

  public void ChangeProductKey(string value)
  {
    if (string.IsNullOrEmpty(value))
    {
      throw new ArgumentException(nameof(value));
    }

    byte[] newProductKey = System.Text.Encoding.UTF8.GetBytes(value);

    var passphraseKind = GetPassphraseKind();
    // When there is no passphrase entry yet, or the passphrase is already the product key, the key
    // file is rewritten so that the new product key becomes the passphrase and opens the recovery
    // key.
    if (passphraseKind == null || passphraseKind == PassphraseKind.ProductKey)
    {
      var masterkey = Decrypt(keyContainer.EncryptedMasterKey);
      ChangeKeyContainer((container) =>
      {
        container.SetEncryptedPassphrase(KeyCrypto.EncryptDPAPI(newProductKey), KeyMode.DPAPI, PassphraseKind.ProductKey);
        container.SetEncryptedRecoveryKey(KeyCrypto.EncryptAES(newProductKey, masterkey), KeyMode.Passphrase);
      }, () =>
      {
        // Memory is updated only after the save succeeds, so it stays in line with the file.
        productKey = newProductKey;
      });
    }
    else
    {
      // In this case the passphrase is not stored as productkey in the keyfile. So we just remember the new productkey in
      // memory, so that we can detect weak passwords and validate the productkey as soon as the user has switched to 
      // productkeys as a passphrase.
      productKey = newProductKey;
    }
  }

  public string GetPassword()
  {
    // A password removed by RemovePassword is null and also gives an empty string here.
    if (password == null || password.Length == 0)
    {
      return string.Empty;
    }
    return System.Text.Encoding.UTF8.GetString(password);
  }

  public void SetPassword(string value)
  {
    if (string.IsNullOrEmpty(value))
    {
      throw new ArgumentNullException(nameof(value));
    }

    // Stores the UTF-8 bytes of the text as the in-memory password that Password-mode decrypts
    // use.
    SetPassword(System.Text.Encoding.UTF8.GetBytes(value));
  }

  public void SetPassword(byte[] value)
  {
    if (value == null)
    {
      throw new ArgumentNullException(nameof(value));
    }

    password = value;
  }

  /// <summary>
  /// Applies the change to a copy, saves it to path, and only then swaps it in and runs
  /// finishedAction. A failed save throws and leaves both the container and in-memory secrets
  /// unchanged.
  /// </summary>
  private void ChangeKeyContainer(Action<KeyContainer> changeAction, Action finishedAction = null, bool raiseKeyChangedEvent = true)
  {
    var keyContainerCopy = keyContainer.Copy();
    if (changeAction != null)
    {
      changeAction.Invoke(keyContainerCopy);
    }
    if (keyContainerCopy.Save(path))
    {
      keyContainer = keyContainerCopy;
      if (finishedAction != null)
      {
        finishedAction.Invoke();
      }
      if (raiseKeyChangedEvent)
      {
        KeyChanged?.Invoke(this, EventArgs.Empty);
      }
    }
    else
    {
      throw KeyFileWriteException.WriteFailed(path);
    }
  }

  public void ChangePassword(string value, string oldPassword)
  {
    if (string.IsNullOrEmpty(value))
    {
      throw new ArgumentNullException(nameof(value));
    }
    // Same value as the old one: nothing happens, and the old password is not verified.
    if (value == oldPassword)
    {
      return;
    }

    // An unprotected master key with an old password given does not enter this branch; it reaches
    // the last one and throws.
    if (keyContainer.EncryptedMasterKey.Mode == KeyMode.Unprotected
      && string.IsNullOrEmpty(oldPassword))
    {
      byte[] newPassword = System.Text.Encoding.UTF8.GetBytes(value);
      var masterKey = Decrypt(keyContainer.EncryptedMasterKey);

      ChangeKeyContainer(
        (container) => container.SetEncryptedMasterKey(KeyCrypto.EncryptAES(newPassword, masterKey), KeyMode.Password),
        () => password = newPassword
      );
    }
    else if (keyContainer.EncryptedMasterKey.Mode == KeyMode.Password)
    {
      byte[] masterKey;

      if (!string.IsNullOrEmpty(oldPassword))
      {
        if (!KeyCrypto.TryDecryptAES(System.Text.Encoding.UTF8.GetBytes(oldPassword), keyContainer.EncryptedMasterKey.Key, out masterKey))
        {
          throw new RalviRio.Common.Interfaces.UserErrorException(RalviRio.Common.SR.KeyManagementWrongPassword);
        }
      }
      else
      {
        // Without an old password the recovery passphrase from SetRecoveryPassphrase opens the
        // recovery key, which yields the master key.
        if (recoveryPassphrase == null)
        {
          throw new ArgumentException("oldPassword");
        }
        if (!KeyCrypto.TryDecryptAES(recoveryPassphrase, keyContainer.EncryptedRecoveryKey.Key, out masterKey))
        {
          throw new RalviRio.Common.Interfaces.UserErrorException(RalviRio.Common.SR.KeyManagementWrongRecoveryKey);
        }
      }

      byte[] newPassword = System.Text.Encoding.UTF8.GetBytes(value);

      ChangeKeyContainer(
        (container) => container.SetEncryptedMasterKey(KeyCrypto.EncryptAES(newPassword, masterKey), KeyMode.Password),
        () => password = newPassword
      );
    }
    else
    {
      throw new InvalidOperationException("masterKeyMode must be either 'Unprotected' or 'Password'!");
    }
  }

  /// <summary>
  /// Requires the current password; the master key is then stored unprotected and the in-memory
  /// password becomes null after the save.
  /// </summary>
  public void RemovePassword(string oldPassword)
  {
    if (string.IsNullOrEmpty(oldPassword))
    {
      throw new ArgumentNullException(nameof(oldPassword));
    }
    if (keyContainer.EncryptedMasterKey.Mode != KeyMode.Password)
    {
      throw new InvalidOperationException("masterKeyMode must be 'Password'!");
    }

    byte[] masterKey;
    if (!KeyCrypto.TryDecryptAES(System.Text.Encoding.UTF8.GetBytes(oldPassword), keyContainer.EncryptedMasterKey.Key, out masterKey))
    {
      throw new RalviRio.Common.Interfaces.UserErrorException(RalviRio.Common.SR.KeyManagementWrongPassword);
    }

    ChangeKeyContainer(
      (container) => container.SetEncryptedMasterKey(masterKey, KeyMode.Unprotected),
      () => password = null
    );
  }

  public static int SaltLength
  {
    get { return saltLength; }
  }

  public string GetBase64EncodedDecryptedEncryptionKey(string fullDatabasePath)
  {
    return Convert.ToBase64String(DecryptedEncryptionKeyFromPath(fullDatabasePath));
  }

  /// <summary>
  /// Loads another database's key file and opens it with this manager's keys as well as that file's
  /// own keys, through TryGetEncryptionKey.
  /// </summary>
  public byte[] DecryptedEncryptionKeyFromPath(string fullDatabasePath)
  {
    var keyFile = KeyPathFromDatabasePath(fullDatabasePath);
    var keyContainer = KeyContainer.Load(keyFile);
    byte[] key;

    if (!TryGetEncryptionKey(keyContainer, out key, null))
    {
      throw new Exception(RalviRio.Common.SR.EncryptionKeyRecoveryFailed);
    }

    return key;
  }

  public byte[] DecryptedEncryptionKey
  {
    // Decrypts in the stored mode without the checksum check and throws on failure.
    get { return Decrypt(keyContainer.EncryptedEncryptionKey); }
  }

  public string Base64EncodedDecryptedEncryptionKey
  {
    get { return Convert.ToBase64String(Decrypt(keyContainer.EncryptedEncryptionKey)); }
  }

  /// <summary>
  /// Unlike Base64EncodedDecryptedEncryptionKey, this checks the checksum and tries every fallback
  /// of TryGetEncryptionKey.
  /// </summary>
  public bool TryGetBase64EncodedDecryptedEncryptionKey(out string base64EncryptedEncryptionKey)
  {
    byte[] key;
    if (TryGetEncryptionKey(out key))
    {
      base64EncryptedEncryptionKey = Convert.ToBase64String(key);
      return true;
    }
    else
    {
      base64EncryptedEncryptionKey = null;
      return false;
    }
  }

  /// <summary>
  /// Brings another database's key file in line with this one. A missing file is skipped. A file
  /// whose key cannot be opened throws KeyRecoveryException.
  /// </summary>
  public void EnsureKeyFileIsCurrent(string fullDatabasePath, string containerRecoveryPassphrase = null)
  {
    var path = KeyPathFromDatabasePath(fullDatabasePath);
    if (!System.IO.File.Exists(path))
    {
      return;
    }

    var container = KeyContainer.Load(path);

    byte[] encryptionKey = null;
    if (TryGetEncryptionKey(container, out encryptionKey, containerRecoveryPassphrase))
    {
      // If IsCurrentComparedTo holds, only the plugin key is refreshed and the file saved;
      // otherwise the file is rewritten as a derived file of the loaded container that keeps its
      // encryption key.
      if (container.IsCurrentComparedTo(keyContainer))
      {
        container.SetEncryptionKeyForPlugin(encryptionKey);
        if (!container.Save(path))
        {
          throw KeyFileWriteException.WriteFailed(path);
        }
      }
      else
      {
        CreateDerivedKeyFile(fullDatabasePath, encryptionKey);
      }
    }
    else
    {
      throw new KeyRecoveryException(RalviRio.Common.SR.EncryptionKeyRecoveryFailed);
    }
  }

  /// <summary>
  /// Checks the KeyFile and fixes it, in case:
  /// - Master key can't be decrypted using the product key, but the recovery key can be decrypted.
  /// - The passphrase can't be restored using the product key.
  /// - The recovery key can't be restored using the product key (after the passphrase has been restored).
  /// </summary>
  /// <param name="productKey">The currently known productkey.</param>
  public bool EnsureKeyFileHealth(string productKey)
  {
    if (productKey == null)
    {
      throw new ArgumentNullException(nameof(productKey));
    }

    var productKeyBytes = System.Text.Encoding.UTF8.GetBytes(productKey);


    // Each part is tested separately: the master key in its mode, the passphrase with DPAPI, and
    // the recovery key with that passphrase.
    bool isMasterKeyDecryptable = TryDecrypt(keyContainer.EncryptedMasterKey, out var masterKey);

    bool isPassphraseDecryptable = KeyCrypto.TryDecryptDPAPI(keyContainer.EncryptedPassphrase.Key, out var decryptedPassphrase);
    bool isRecoveryKeyDecryptable;
    byte[] recoveredMasterKey;
    if (isPassphraseDecryptable)
    {
      isRecoveryKeyDecryptable = KeyCrypto.TryDecryptAES(decryptedPassphrase, keyContainer.EncryptedRecoveryKey.Key, out recoveredMasterKey);
    }
    else
    {
      // Try to fix the passphrase using the product key.
      if (keyContainer.EncryptedPassphrase.PassphraseKind != PassphraseKind.ProductKey)
      {
        Logger.Error("EnsureKeyFileHealth. Passphrase not decryptable.1");
        return false;
      }

      // If the passphrase cannot be read, the product key is tried in its place, but only when the
      // passphrase kind is ProductKey.
      isRecoveryKeyDecryptable = KeyCrypto.TryDecryptAES(productKeyBytes, keyContainer.EncryptedRecoveryKey.Key, out recoveredMasterKey);
    }

    if (!isMasterKeyDecryptable && !isRecoveryKeyDecryptable)
    {
      Logger.Error("EnsureKeyFileHealth. Master key and recovery key can't be decrypted.");
      // Can't be fixed!
      return false;
    }

    // Repairs go to a copy that is saved only at the end, so an early false return leaves the file
    // untouched.
    var newKeyContainer = keyContainer.Copy();

    if (!isMasterKeyDecryptable)
    {
      Logger.Warn("EnsureKeyFileHealth. Master key must be fixed.");

      if (isRecoveryKeyDecryptable)
      {
        // The new masterkey gets the same masterKeyMode.
        var masterKeyMode = newKeyContainer.EncryptedMasterKey.Mode;
        // The master key recovered through the recovery key is stored again in its old mode.
        var encryptedMasterKey = EncryptNewMasterKey(masterKeyMode, recoveredMasterKey);
        newKeyContainer.SetEncryptedMasterKey(encryptedMasterKey, masterKeyMode);
      }
      else
      {
        Logger.Error("EnsureKeyFileHealth. Master key and recovery key can't be decrypted.");
        return false;
      }
    }

    if (!isPassphraseDecryptable)
    {
      Logger.Warn("EnsureKeyFileHealth. Passphrase key must be fixed.");
      if (newKeyContainer.EncryptedPassphrase.PassphraseKind != PassphraseKind.ProductKey)
      {
        Logger.Error("EnsureKeyFileHealth. Passphrase not decryptable.2");
        // The passphrase can obviously only be decrypted if it was generated at setup time, where the ProductKey
        // was used as a passphrase.
        return false;
      }
      // The passphrase entry is rewritten as the product key with DPAPI, so this machine can read
      // it again.
      newKeyContainer.SetEncryptedPassphrase(KeyCrypto.EncryptDPAPI(productKeyBytes), KeyMode.DPAPI, PassphraseKind.ProductKey);

      if (!isRecoveryKeyDecryptable)
      {
        Logger.Warn("EnsureKeyFileHealth. Recovery key must be fixed.1");
        newKeyContainer.SetEncryptedRecoveryKey(KeyCrypto.EncryptAES(productKeyBytes, masterKey), KeyMode.Passphrase);
      }
    }
    else
    {
      // Restore recovery key for old productkey based key files. The recovery key is tha base for master key decryption
      // using passwords. These key files didn't support master key decryption by password. We add there the productkey
      // as recovery key, as it has been passphrase prior to the introduction of master key decryption. Therefore, we
      // can restore the recovery key from the passphrase.

      if (!isRecoveryKeyDecryptable)
      {
        Logger.Warn("EnsureKeyFileHealth. Recovery key must be fixed.2");
        // The readable passphrase opens the recovery key rebuilt around the current master key.
        newKeyContainer.SetEncryptedRecoveryKey(KeyCrypto.EncryptAES(decryptedPassphrase, masterKey), KeyMode.Passphrase);
      }
    }

    // Writes only when something was broken, and only after checking that the repaired copy still
    // opens the encryption key.
    if (!isMasterKeyDecryptable || !isRecoveryKeyDecryptable || !isPassphraseDecryptable)
    {
      if (!CanDecryptEncryptionKey(newKeyContainer))
      {
        Logger.Error("EnsureKeyFileHealth. Encryption key not decryptable.");
        // Can't be fixed, since we can't even decrypte the encryption key.
        return false;
      }

      if (newKeyContainer.Save(path))
      {
        keyContainer = newKeyContainer;
        Logger.Warn("EnsureKeyFileHealth. File rewritten.");
        KeyChanged?.Invoke(this, EventArgs.Empty);
      }
      else
      {
        throw KeyFileWriteException.WriteFailed(path);
      }
    }

    return true;
  }

  /// <summary>
  /// Ensures that the decryptable passphrase contained in the keyfile is the current productkey. We need
  /// this to ensure, that the passphrase stays up to date even in cases where the productkey has been updated
  /// in the registry by setup, and where the master key cannot be decrypted using the ProductKey - therefore
  /// we check here that the passphrase can be decrypted using a DPAPI mechanism (which doesn't need password- or
  /// passphrase-based decryption), and then verify if the current productkey equals the passphrase (if the 
  /// passphrase is used as a ProductKey).
  /// </summary>
  /// <param name="productKey">Product key to ensure passphrase equality of.</param>
  public bool EnsureKeyFilePassphraseIsCurrent(string productKey)
  {
    if (productKey == null)
    {
      throw new ArgumentNullException(nameof(productKey));
    }

    var productKeyBytes = System.Text.Encoding.UTF8.GetBytes(productKey);

    if (!KeyCrypto.TryDecryptDPAPI(keyContainer.EncryptedPassphrase.Key, out var passphraseBytes))
    {
      Logger.Error("EnsureKeyFilePassphraseIsCurrent. Can't decrypt Passphrase.");
      return false;
    }

    // Other passphrase kinds are left alone and count as current.
    if (keyContainer.EncryptedPassphrase.PassphraseKind != PassphraseKind.ProductKey)
    {
      return true;
    }

    // Compares byte by byte; the stored passphrase and recovery key are replaced only when they
    // differ from the product key.
    if (!StructuralComparisons.StructuralEqualityComparer.Equals(passphraseBytes, productKeyBytes))
    {
      if (!TryDecrypt(keyContainer.EncryptedMasterKey, out var masterKey))
      {
        Logger.Error("EnsureKeyFilePassphraseIsCurrent. Can't decrypt masterkey.");
        return false;
      }
      ChangeKeyContainer((container) =>
      {
        container.SetEncryptedPassphrase(KeyCrypto.EncryptDPAPI(productKeyBytes), KeyMode.DPAPI, PassphraseKind.ProductKey);
        container.SetEncryptedRecoveryKey(KeyCrypto.EncryptAES(productKeyBytes, masterKey), KeyMode.Passphrase);
      }, () =>
      {
        Logger.Warn("EnsureKeyFilePassphraseIsCurrent. File rewritten.");
      });
    }
    return true;
  }

  public bool CanDecryptEncryptionKey(KeyContainer container = null)
  {
    byte[] key;
    // Null checks the loaded container; another container is tried with all the fallbacks of
    // TryGetEncryptionKey.
    return TryGetEncryptionKey(container ?? keyContainer, out key);
  }

  public bool TryGetEncryptionKey(out byte[] key)
  {
    return TryGetEncryptionKey(keyContainer, out key);
  }

  /// <summary>
  /// Tries the following in order and stops at the first key that passes the checksum: a recovery
  /// passphrase given by the caller against the container's recovery key; for a container that is
  /// not the loaded one, the loaded master key, the loaded recovery key, and the loaded passphrase
  /// against the container's recovery key; then the container's own master key and recovery key in
  /// their stored modes.
  /// </summary>
  internal bool TryGetEncryptionKey(KeyContainer container, out byte[] key, string containerRecoveryPassphrase = null)
  {
    byte[] masterKey = null;
    byte[] recoveryKey = null;

    if (!string.IsNullOrEmpty(containerRecoveryPassphrase)
      && KeyCrypto.TryDecryptAES(System.Text.Encoding.UTF8.GetBytes(containerRecoveryPassphrase), container.EncryptedRecoveryKey.Key, out recoveryKey)
      && InnerTryGetEncryptionKey(recoveryKey, container.EncryptedEncryptionKey, out key))
    {
      // A manual recovery passphrase was provided, and the encryption key could be decrypted.
      return true;
    }

    if (!ReferenceEquals(container, keyContainer))
    {
      // A derived key file shares the master key, so the loaded master key usually opens its
      // encryption key.
      if (TryDecrypt(keyContainer.EncryptedMasterKey, out masterKey)
        && InnerTryGetEncryptionKey(masterKey, container.EncryptedEncryptionKey, out key))
      {
        // Encryption key cannot be decrypted, however, we have the Master key of the current keyfile,
        // which can decrypt the encryptionkey of the new (backup.key)keyfile.
        return true;
      }
      // Last ditch effort - up to v7.0: Master key is encrypted using PassphraseKind.ProductKey. Last match:
      // Decrypt using keyContainer.RecoveryKey, which works for v7.0 key files.
      //
      // This code block works as long as keyFiles with version 6 are supported, as it handles all ProductKey-masterKey-key
      // files.
      //
      // Also see GetBase64EncodedDecryptedEncryptionKey.
      if (keyContainer.EncryptedRecoveryKey != null)
      {
        if (TryDecrypt(keyContainer.EncryptedRecoveryKey, out recoveryKey) && masterKey != recoveryKey
          && InnerTryGetEncryptionKey(recoveryKey, container.EncryptedEncryptionKey, out key))
        {
          return true;
        }
        // Last ditch effort - before v8.0: Decrypt using Product Key as a passphrase.
        byte[] passphrase = null;
        var encryptedPassphrase = keyContainer.EncryptedPassphrase;
        if (encryptedPassphrase != null
          && TryDecrypt(encryptedPassphrase, out passphrase)
          && KeyCrypto.TryDecryptAES(passphrase, container.EncryptedRecoveryKey.Key, out recoveryKey) && masterKey != recoveryKey
          && InnerTryGetEncryptionKey(recoveryKey, container.EncryptedEncryptionKey, out key))
        {
          return true;
        }
      }
    }

    if (TryDecrypt(container.EncryptedMasterKey, out masterKey)
        && InnerTryGetEncryptionKey(masterKey, container.EncryptedEncryptionKey, out key))
    {
      return true;
    }

    // Decrypting the recovery key in its Passphrase mode yields the master key, which then gets
    // its own chance at the encryption key.
    if (TryDecrypt(container.EncryptedRecoveryKey, out recoveryKey) && masterKey != recoveryKey
        && InnerTryGetEncryptionKey(recoveryKey, container.EncryptedEncryptionKey, out key))
    {
      return true;
    }

    key = null;
    return false;
  }

  /// <summary>
  /// A key counts as found only if it decrypts and also matches the entry's checksum.
  /// </summary>
  internal static bool InnerTryGetEncryptionKey(byte[] masterkey, KeyContainer.EncryptedKey encryptionKey, out byte[] decryptedEncryptionKey)
  {
    if (KeyCrypto.TryDecryptAES(masterkey, encryptionKey.Key, out decryptedEncryptionKey) && IsCorrectEncryptionKey(decryptedEncryptionKey, encryptionKey.Checksum))
    {
      return true;
    }

    return false;
  }

  /// <summary>
  /// The checksum must decrypt under the candidate key to exactly ChecksumInitValue; a wrong key
  /// usually fails the decryption and returns false.
  /// </summary>
  internal static bool IsCorrectEncryptionKey(byte[] encryptionKey, byte[] checksum)
  {
    try
    {
      return StructuralComparisons.StructuralEqualityComparer.Equals(KeyCrypto.DecryptAES(encryptionKey, checksum), ChecksumInitValue);
    }
    catch (System.Security.Cryptography.CryptographicException)
    {
      return false;
    }
  }

  internal static byte[] GetDerivedKey(byte[] key, byte[] salt)
  {
    return CryptoUtil.GetDerivedKey(key, salt, KeyLength);
  }

  /// <summary>
  /// Refuses lengths of 8 or less; the callers here ask for 32 or 16 bytes.
  /// </summary>
  private static byte[] GetRandomBytes(int length)
  {
    if (length <= 8)
    {
      throw new ArgumentOutOfRangeException(nameof(length));
    }

    return CryptoUtil.GetRandomBytes(length);
  }

  public static byte[] CreateNewEncryptionKey()
  {
    return GetRandomBytes(KeyLength);
  }

  /// <summary>
  /// Replaces the extension with .key, or appends .key when there is none: store.msstore gives
  /// store.key, and store gives store.key.
  /// </summary>
  public static string KeyFileNameFromDatabaseFilename(string databaseFilename)
  {
    if (string.IsNullOrEmpty(System.IO.Path.GetExtension(databaseFilename)))
    {
      return databaseFilename + ".key";
    }
    else
    {
      // There could be collisions if there is a RalviRio.old.msstore.
      return System.IO.Path.ChangeExtension(databaseFilename, ".key");
    }
  }

  /// <summary>
  /// The path must have both a directory and a file name; a bare name such as store.msstore throws.
  /// </summary>
  public static string KeyPathFromDatabasePath(string fullDatabasePath)
  {
    if (string.IsNullOrWhiteSpace(System.IO.Path.GetFileName(fullDatabasePath)))
    {
      throw new ArgumentOutOfRangeException(nameof(fullDatabasePath), "Parameter must contain a filename.");
    }
    if (string.IsNullOrWhiteSpace(System.IO.Path.GetDirectoryName(fullDatabasePath)))
    {
      throw new ArgumentOutOfRangeException(nameof(fullDatabasePath), "Parameter must contain a directory.");
    }

    return KeyManager.KeyFileNameFromDatabaseFilename(fullDatabasePath);
  }

  /// <summary>
  /// Sets no path, so the manager built here has no key file to save to.
  /// </summary>
  private static KeyManager InitializeWithKeyContainer(KeyContainer keyContainer, string productKey)
  {
    KeyManager result = new KeyManager();
    result.keyContainer = keyContainer;
    result.SetProductKey(productKey);
    return result;
  }

  public bool MasterKeyIsPasswordProtected
  {
    get { return keyContainer.EncryptedMasterKey.Mode == KeyMode.Password; }
  }

  /// <summary>
  /// Puts the master key under a new passphrase with a new Id. Without storePassphrase the stored
  /// passphrase entry holds empty bytes, so only the user's copy can open the recovery key. Returns
  /// the Id in "D" form.
  /// </summary>
  private string SetRecoveryKey(bool storePassphrase, string passphrase)
  {
    var passphraseBytes = storePassphrase ? KeyCrypto.EncryptDPAPI(System.Text.Encoding.UTF8.GetBytes(passphrase)) : new byte[0];
    var masterKey = Decrypt(keyContainer.EncryptedMasterKey);
    var passphraseId = Guid.NewGuid();

    ChangeKeyContainer((container) =>
    {
      container.SetEncryptedPassphrase(passphraseBytes, KeyMode.DPAPI, PassphraseKind.Untyped, passphraseId);
      container.SetEncryptedRecoveryKey(KeyCrypto.EncryptAES(System.Text.Encoding.UTF8.GetBytes(passphrase), masterKey), KeyMode.Passphrase);
    });

    return passphraseId.ToString("D");
  }

  /// <summary>
  /// Generates a new passphrase, installs it through SetRecoveryKey and hands back both the
  /// passphrase Id and the passphrase.
  /// </summary>
  public RecoveryKey GenerateRecoveryKey(bool storePassphrase)
  {
    var passphrase = GeneratePassphrase();
    return new RecoveryKey(SetRecoveryKey(storePassphrase, passphrase), passphrase);
  }

  /// <summary>
  /// Only an unprotected master key with a recovery key can get a password. ChangePassword with a
  /// null old password then stores the master key in Password mode and keeps the password in
  /// memory.
  /// </summary>
  public void InitializePasswordProtection(string password)
  {
    if (string.IsNullOrWhiteSpace(password))
    {
      throw new ArgumentOutOfRangeException(nameof(password), "The password must not be empty.");
    }

    if (keyContainer.EncryptedMasterKey.Mode != KeyMode.Unprotected)
    {
      throw new InvalidOperationException("The master key is already protected.");
    }

    if (keyContainer.EncryptedRecoveryKey?.Key == null)
    {
      throw new InvalidOperationException("Password protection is not supported without a recovery key.");
    }

    ChangePassword(password, null);
  }
}
