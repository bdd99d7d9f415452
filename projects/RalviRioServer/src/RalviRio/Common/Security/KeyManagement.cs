/*
 * Keeps a two-level key hierarchy on disk: a random 32-byte master key encrypts a random 32-byte
 * encryption key, and the master key itself is stored plain, DPAPI-protected or encrypted under a
 * password. A passphrase, typed by the user or taken from the product key, also encrypts the
 * master key, so the master key can be got back from the recovery entry. Every change follows one
 * cycle: decrypt what is needed from the current KeyContainer, build a changed container, pass it
 * to kcg with the container path, and only on a true result replace the container field and raise
 * ContainerChanged. The password, product key and recovery passphrase live only in memory and must
 * be set before the calls that decrypt with them. The nested Crypto class supplies salted AES
 * whose output carries its own salt and IV, plus machine-scope DPAPI. Every recovered encryption
 * key is checked by decrypting a stored checksum back to CheckValue.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

using Texts = RalviRio.Common.Properties.Resources;
using rh = hf.rh;


namespace RalviRio.Common.Security
{
    /// <summary>
    /// One instance holds one container and the path it is written to; the constructor is private,
    /// so instances come only from Open or FromContainer.
    /// </summary>
    public sealed class KeyManagement
    {
        private static readonly int randomBytesPerWord;
        private static readonly int wordsPerPassphrase;
        /// <summary>
        /// Each random byte yields two letters, one per 4-bit nibble, so 3 bytes give 6 letters per
        /// word.
        /// </summary>
        private static readonly int charsPerWord;
        /// <summary>
        /// Replaced only after kcg accepts a new container, so a failed write leaves the previous
        /// one in place.
        /// </summary>
        private KeyContainer container;
        /// <summary>
        /// Full file name with the container extension, as returned by GetContainerFileName; every
        /// write of this instance goes to it.
        /// </summary>
        private string containerPath;
        /// <summary>
        /// Chosen once per process in the static constructor from the product type; Create uses it
        /// to store new master keys.
        /// </summary>
        private static KeyMode defaultMasterKeyMode;

        /// <summary>
        /// charsPerWord must be set after the two values it multiplies. An exception from
        /// GetDefaultMasterKeyMode here surfaces as TypeInitializationException and leaves the type
        /// unusable for the rest of the process.
        /// </summary>
        static KeyManagement()
        {
            randomBytesPerWord = 3;                     // Number of random bytes for a key word
            wordsPerPassphrase = 5;                     // Number of key words in a passphrase
            charsPerWord = randomBytesPerWord * 2;

            // 32 ASCII bytes: for index 0 to 31, the lowercase hex digit of index mod 16, so the
            // 16 digits appear twice. VerifyChecksum compares a decrypted checksum with these
            // bytes.
            CheckValue = Encoding.UTF8.GetBytes(
                string.Join( String.Empty,
                    Enumerable.Range( 0, 32 ).Select( index => Convert.ToString( index % 16, 16 ) ) ) );
            // 16 ASCII bytes, the hex digits of 15 - index, so they count down. Passed as DPAPI
            // optional entropy, so a blob only unprotects when these exact bytes are supplied
            // again.
            DpapiEntropy = Encoding.UTF8.GetBytes(
                String.Join( String.Empty,
                    Enumerable.Range(0, 16).Select( index => Convert.ToString( 15 - index, 16 ) ) ) );

            defaultMasterKeyMode = GetDefaultMasterKeyMode();
        }

        /// <summary>
        /// Empty arrays, not null, mean unset for both the product key and the password; both are
        /// kept only in memory, and the checks on them test null and zero length alike.
        /// </summary>
        private byte[] productKey = new Byte[ 0 ];
        private byte[] masterKeyPassword = new Byte[ 0 ];

        internal static readonly byte[] CheckValue;
        internal static readonly byte[] DpapiEntropy;
        /// <summary>
        /// Fallback secret for Passphrase-mode entries when the DPAPI-stored passphrase cannot be
        /// read. It stays null until SetRecoveryPassphrase runs, which stores an empty array for
        /// empty input.
        /// </summary>
        private byte[] recoveryPassphrase;
        /// <summary>
        /// Id for the next ResetPassphrase; set by NewPassphraseId and cleared after every
        /// ResetPassphrase, whether it succeeds or throws.
        /// </summary>
        private Guid? passphraseId;

        /// <summary>
        /// Raised after a changed container has been written and stored in the container field;
        /// UpdateEncryptionKeyInfo suppresses it.
        /// </summary>
        public EventHandler ContainerChanged;


        /// <summary>
        /// Server products get DPAPI, which binds a new master key to the machine; service provider
        /// and home editions store it unprotected. Unknown and any other value throw, and because
        /// the static constructor calls this method, that failure blocks the whole type.
        /// </summary>
        private static KeyMode GetDefaultMasterKeyMode()
        {
            switch ( hf.qp.hkj )
            {
                case ProductType.Server:
                    return KeyMode.DPAPI;

                case ProductType.ServiceProviderEdition:
                    return KeyMode.Unprotected;

                case ProductType.Home:
                    return KeyMode.Unprotected;

                case ProductType.Unknown:
                default:
                    throw new Exception( Texts.InternalOrUnexpectedError );
            }
        }


        private KeyManagement()
        {
        }


        /// <summary>
        /// Returns the plain bytes of one container entry, dispatching on its Mode. Passphrase and
        /// MasterKey modes recurse: the container's passphrase or master key entry is decrypted
        /// first, then used as the AES key for this entry. Password mode needs SetPassword to have
        /// run. Every failure throws; TryDecryptKey is the counterpart that returns false and adds
        /// a fallback.
        /// </summary>
        internal byte[] DecryptKey( KeyContainer.acp encryptedKey )
        {
            if ( encryptedKey == null )
            {
                throw new ArgumentNullException("encryptedContainer");
            }
            switch ( encryptedKey.Mode )
            {
                case KeyMode.Unprotected:
                    return encryptedKey.Key;
                case KeyMode.DPAPI:
                    return Crypto.Unprotect( encryptedKey.Key );
                case KeyMode.Password:
                    return Crypto.Decrypt( masterKeyPassword, encryptedKey.Key );
                case KeyMode.Passphrase:
                    KeyContainer.acp encryptedPassphrase =
                        container.EncryptedPassphrase;
                    return Crypto.Decrypt( DecryptKey( encryptedPassphrase ), encryptedKey.Key );
                case KeyMode.MasterKey:
                    return Crypto.Decrypt( DecryptKey( container.EncryptedMasterKey ), encryptedKey.Key );
                default:
                    throw new ArgumentException(
                        String.Format( Texts.KeyManagementUnexpectedKeyContainer +
                            Texts.UnexpectedValue, encryptedKey.Mode ) );
            }
        }


        /// <summary>
        /// Same dispatch as DecryptKey, but a failure comes back as false with a null key. The
        /// Crypto helpers absorb only CryptographicException, so null arguments still throw.
        /// </summary>
        internal bool TryDecryptKey( KeyContainer.acp encryptedKey, out byte[] decryptedKey )
        {
            if ( encryptedKey == null )
            {
                throw new ArgumentNullException("encryptedContainer");
            }
            switch ( encryptedKey.Mode )
            {
                case KeyMode.Unprotected:
                    decryptedKey = encryptedKey.Key;
                    return true;
                case KeyMode.DPAPI:
                    return Crypto.TryUnprotect( encryptedKey.Key, out decryptedKey );
                case KeyMode.Password:
                    return Crypto.TryDecrypt( masterKeyPassword, encryptedKey.Key, out decryptedKey );
                // The passphrase is first taken from the container's DPAPI-protected entry. If
                // that cannot be read, or does not open this entry, the recovery passphrase from
                // SetRecoveryPassphrase is tried; a null or empty one means there is no second
                // try.
                case KeyMode.Passphrase:
                    KeyContainer.acp encryptedPassphrase = container.EncryptedPassphrase;
                    byte[] passphrase;
                    if ( TryDecryptKey( encryptedPassphrase, out passphrase ) )
                    {
                        if ( Crypto.TryDecrypt( passphrase, encryptedKey.Key, out decryptedKey ) )
                        {
                            return true;
                        }
                    }
                    if(!(recoveryPassphrase is null ||
                        recoveryPassphrase.Length == 0))
                    {
                        return Crypto.TryDecrypt(recoveryPassphrase, encryptedKey.Key, out decryptedKey);
                    }
                    decryptedKey = null;
                    return false;
                // The master key entry is decrypted in its own mode and then used as the key for
                // this entry; a failure at either step gives false.
                case KeyMode.MasterKey:
                    byte[] masterKey;
                    if ( !TryDecryptKey( container.EncryptedMasterKey, out masterKey ) )
                    {
                        decryptedKey = null;
                        return false;
                    }
                    return Crypto.TryDecrypt( masterKey, encryptedKey.Key, out decryptedKey );
                default:
                    throw new ArgumentException(
                        String.Format( Texts.KeyManagementUnexpectedKeyContainer +
                            Texts.UnexpectedValue, encryptedKey.Mode ) );
            }
        }


        /// <summary>
        /// 6 letters times 5 words plus 4 dashes gives 34 characters.
        /// </summary>
        public static int PassphraseLength
        {
            get
            {
                return ( charsPerWord * wordsPerPassphrase + ( wordsPerPassphrase - 1 ) );
            }
        }


        /// <summary>
        /// Draws 15 random bytes and writes each as two letters from a 16-letter alphabet, high
        /// nibble first, in five 6-letter words joined by dashes. Each letter carries 4 bits, so a
        /// passphrase holds 120 random bits. Example: byte 0x3C gives alphabet[3] and alphabet[12],
        /// the letters d and p.
        /// </summary>
        public static string GeneratePassphrase()
        {
            char[] alphabet = "abcdefghklmnprst".ToCharArray();
            byte[] randomBytes = KeyManagement.GetRandomBytes( randomBytesPerWord * wordsPerPassphrase );
            char[] passphrase = new Char[ KeyManagement.PassphraseLength ];
            Boolean highNibble = true;

            for ( int word = 0 ; word < wordsPerPassphrase ; word++ )
            {
                // Each word takes 6 letters plus one dash slot, so the words start at positions 0,
                // 7, 14, 21 and 28.
                int wordStart = ( word * ( charsPerWord + 1 ) );
                for ( int position = wordStart ; position < wordStart + charsPerWord ; position++ )
                {
                    // Subtracting word removes the dashes that come before this position. Example:
                    // word 1 spans positions 7 to 12; (7-1)/2 = 3 and (12-1)/2 = 5, so it uses
                    // bytes 3 to 5, and integer division gives both letters of a byte the same
                    // index.
                    int byteIndex = ( position - word ) / 2;
                    passphrase[ position ] = ( highNibble ? alphabet[ randomBytes[ byteIndex ] / 16 ] :
                        alphabet[ randomBytes[ byteIndex ] % 16 ] );
                    // With an even number of letters per word, the flag is true again at the start
                    // of every word, so each byte is read high nibble first, then low nibble.
                    highNibble = !highNibble;
                }
                // The last word gets no trailing dash, which keeps the array at exactly
                // PassphraseLength.
                if ( word < wordsPerPassphrase - 1 )
                {
                    passphrase[ wordStart + charsPerWord ] = '-';
                }
            }

            return ( new String( passphrase ) );
        }


        /// <summary>
        /// Stores a master key in the given mode. Password mode needs masterKeyPassword to be set
        /// first; Passphrase and MasterKey modes are not accepted and throw.
        /// </summary>
        private byte[] ProtectMasterKey( KeyMode mode, byte[] masterKey )
        {
            switch ( mode )
            {
                case KeyMode.Unprotected:
                    return ( masterKey );
                case KeyMode.DPAPI:
                    return ( Crypto.Protect( masterKey ) );
                case KeyMode.Password:
                    if ( ( masterKeyPassword == null ) ||
                            ( masterKeyPassword.Length == 0 ) )
                    {
                        throw new Exception( "Password has not been set yet." );
                    }
                    return ( Crypto.Encrypt( masterKeyPassword, masterKey ) );
                default:
                    throw new Exception( "Wrong mode for master key." );
            }
        }


        /// <summary>
        /// Replaces the master key with fresh random bytes but keeps the same encryption key, so
        /// data under the encryption key stays readable. The old master key must decrypt, and the
        /// encryption key must pass its checksum, before anything is written. The new container is
        /// built from scratch, so only the entries set here carry over.
        /// </summary>
        public void RenewMasterKey()
        {
            DebugLog.hbj( "Changing the encryption key" );

            // Throws when the master key is lost; RecoverMasterKey or Repair must run first.
            byte[] oldMasterKey = DecryptKey( container.EncryptedMasterKey );
            KeyMode mode = container.EncryptedMasterKey.Mode;
            byte[] encryptionKey;
            // The checksum test stops a key that decrypts but does not match the stored encryption
            // key from being re-wrapped.
            if ( ( !Crypto.TryDecrypt( oldMasterKey, container.EncryptedEncryptionKey.Key,
                    out encryptionKey ) ) ||
                    ( !VerifyChecksum( encryptionKey, container.EncryptionKeyChecksum ) ) )
            {
                throw new Exception(
                    rh.EncryptionKeyRecoveryFailed );
            }

            KeyContainer newContainer = new KeyContainer();
            byte[] newMasterKey = GetRandomBytes( 32 );
            // Uses the same mode as before; in Password mode this relies on masterKeyPassword
            // still being set.
            byte[] protectedMasterKey = ProtectMasterKey( mode, newMasterKey );
            newContainer.kbm( protectedMasterKey, mode );

            // The encryption key and its checksum are both encrypted again with fresh salts and
            // IVs, so the stored bytes change even though the key stays the same.
            newContainer.kbw( Crypto.Encrypt( newMasterKey, encryptionKey ),
                Crypto.Encrypt( encryptionKey, CheckValue ) );
            newContainer.kbv( encryptionKey );

            // The recovery entry holds the master key encrypted under the passphrase, so it has to
            // be rebuilt for the new master key.
            if ( ( container?.EncryptedRecoveryKey != null ) &&
                    ( container?.EncryptedPassphrase != null ) )
            {
                byte[] passphrase;
                // When the stored passphrase is readable, its DPAPI blob, mode, kind and id carry
                // over unchanged, and only the recovery entry is encrypted again under the
                // passphrase.
                if ( TryDecryptKey( container.EncryptedPassphrase, out passphrase ) )
                {
                    GetPassphraseKind();
                    KeyContainer.acp encryptedPassphrase = container.EncryptedPassphrase;
                    newContainer.kbr( encryptedPassphrase.Key, encryptedPassphrase.Mode, encryptedPassphrase.PassphraseKind, encryptedPassphrase.Id );
                    newContainer.kbp( Crypto.Encrypt( passphrase, newMasterKey ), container.EncryptedRecoveryKey.Mode );
                }
                else if ( ( productKey != null ) && ( IsValidRecoveryCode( productKey ) ) )
                {
                    DebugLog.hbk( "Encrypted and product key are still unchanged" );

                    // The in-memory product key is used if it opens the old recovery entry; it
                    // becomes the new passphrase, DPAPI-protected, of kind ProductKey and without
                    // an id.
                    newContainer.kbr( Crypto.Protect( productKey ), KeyMode.DPAPI,
                        PassphraseKind.ProductKey, null );
                    newContainer.kbp( Crypto.Encrypt( productKey, newMasterKey ), container.EncryptedRecoveryKey.Mode );
                }
                else
                {
                    // When neither the passphrase nor the product key works, nothing is written
                    // and the old container stays in place.
                    throw new Exception(
                        rh.KeyManagementRenewMasterKeyPassphraseError );
                }
            }

            // Only a true result from kcg swaps the field and raises the event.
            if ( newContainer.kcg( containerPath ) )
            {
                container = newContainer;
                ContainerChanged?.Invoke( this, EventArgs.Empty );
            }
            else
            {
                throw ContainerSaveException.Create( containerPath );
            }
        }


        /// <summary>
        /// True when the master key entry cannot be decrypted in its mode, for example a DPAPI blob
        /// made on another machine, or a Password-mode entry while masterKeyPassword is unset or
        /// wrong.
        /// </summary>
        public bool IsMasterKeyLost()
        {
            byte[] masterKey;
            return !TryDecryptKey( container.EncryptedMasterKey, out masterKey );
        }


        /// <summary>
        /// Restores an unreadable master key entry from the recovery code. Returns true at once if
        /// the master key still decrypts. Returns false if the code does not open the recovery
        /// entry or the write fails. Throws if the code opens the entry but the master key it
        /// yields fails the encryption key checksum.
        /// </summary>
        public bool RecoverMasterKey( string recoveryCode )
        {
            byte[] masterKey;
            if ( TryDecryptKey( container.EncryptedMasterKey, out masterKey ) )
            {
                return true;
            }

            KeyMode mode = container.EncryptedMasterKey.Mode;
            // The code is used as its UTF-8 bytes; Encoding.UTF8.GetBytes throws on null.
            byte[] recoveryBytes = Encoding.UTF8.GetBytes( recoveryCode );
            byte[] recoveredMasterKey;
            if ( !Crypto.TryDecrypt( recoveryBytes, container.EncryptedRecoveryKey.Key,
                    out recoveredMasterKey ) )
            {
                return ( false );
            }

            byte[] encryptionKey;
            if ( ( !Crypto.TryDecrypt( recoveredMasterKey, container.EncryptedEncryptionKey.Key,
                    out encryptionKey ) ) ||
                    ( !VerifyChecksum( encryptionKey, container.EncryptionKeyChecksum ) ) )
            {
                throw new Exception( rh.EncryptionKeyRecoveryFailed );
            }

            // The master key is protected again in the mode recorded in the container. This step
            // sits outside the try, so a Password-mode container without a password set throws
            // instead of returning false.
            byte[] protectedMasterKey = ProtectMasterKey( mode, recoveredMasterKey );
            try
            {
                UpdateContainer( newContainer =>
                {
                    newContainer.kbm( protectedMasterKey, mode );
                    // The code itself becomes the DPAPI-stored passphrase. GetPassphraseKind reads
                    // the container field, which still holds the old container while this lambda
                    // runs, so the kind is the old one; the id comes from the container being
                    // changed.
                    newContainer.kbr( Crypto.Protect( recoveryBytes ), KeyMode.DPAPI,
                        GetPassphraseKind(),
                        newContainer.EncryptedPassphrase.Id );
                },  null, true );
            }
            catch ( ContainerSaveException )
            {
                // Only failed writes turn into false; every other exception passes through.
                return false;
            }
            return true;
        }


        /// <summary>
        /// Resolves the file name with its extension and takes the container from KeyContainer.kcf.
        /// The product key, password and recovery passphrase all start unset, so a Password-mode
        /// container needs SetPassword before anything can be decrypted.
        /// </summary>
        public static KeyManagement Open( string path )
        {
            KeyManagement keyManagement = new KeyManagement();
            keyManagement.containerPath = GetContainerFileName( path );
            keyManagement.container = KeyContainer.kcf( keyManagement.containerPath );

            return ( keyManagement );
        }


        /// <summary>
        /// Writes a new container file and returns nothing; an instance for it comes from Open. The
        /// arguments are checked first, then the directory must exist, the file must not exist, and
        /// kci must return true for the file name.
        /// </summary>
        public static void Create( string path, PassphraseKind passphraseKind,
            byte[] passphrase )
        {
            if ( String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException(
                    Texts.KeyManagementNoContainerProvided );
            }
            if ( !Enum.IsDefined( typeof( PassphraseKind ), passphraseKind ) )
            {
                throw new ArgumentOutOfRangeException(
                    Texts.KeyManagementInvalidPassphraseKind );
            }
            if ( passphrase == null )
            {
                throw new ArgumentNullException(
                    Texts.KeyManagementNoMasterPasswordProvided );
            }
            if ( passphrase.Length == 0 )
            {
                throw new ArgumentOutOfRangeException(
                    Texts.KeyManagementNoMasterPasswordProvided );
            }

            if ( !Directory.Exists( Path.GetDirectoryName( path ) ) )
            {
                throw new DirectoryNotFoundException( Path.GetDirectoryName( path ) );
            }
            String fileName = GetContainerFileName( path );
            if ( File.Exists( fileName ) )
            {
                throw new IOException( fileName +
                    Texts.KeyManagementContainerAlreadyExists );
            }
            if ( !KeyContainer.kci( fileName ) )
            {
                throw new IOException( Texts.KeyManagementCannotCreateContainer1 +
                    fileName + Texts.KeyManagementCannotCreateContainer2 );
            }

            // Two independent 32-byte random keys.
            byte[] masterKey = GetRandomBytes( 32 );
            byte[] encryptionKey = KeyManagement.GetRandomBytes( 32 );

            KeyContainer newContainer = new KeyContainer();
            // GetDefaultMasterKeyMode only returns DPAPI or Unprotected, so only other values can
            // reach the default branch.
            switch ( defaultMasterKeyMode )
            {
                case KeyMode.Unprotected:
                    newContainer.kbm( masterKey, KeyMode.Unprotected );
                    break;
                case KeyMode.DPAPI:
                    newContainer.kbm( Crypto.Protect( masterKey ), KeyMode.DPAPI );
                    break;
                case KeyMode.MasterKey:
                default:
                    throw new Exception( String.Format( Texts.KeyManagementUnconfiguredKeyOrigin +
                        Texts.UnexpectedValue, defaultMasterKeyMode ) );
            }

            // The master key encrypted under the passphrase goes to kbp; RecoverMasterKey later
            // decrypts EncryptedRecoveryKey with a passphrase to get the master key back.
            newContainer.kbp( Crypto.Encrypt( passphrase, masterKey ), KeyMode.Passphrase );
            // The passphrase itself is kept DPAPI-protected, so TryDecryptKey can open
            // Passphrase-mode entries on this machine without anyone typing it.
            newContainer.kbr( Crypto.Protect( passphrase ), KeyMode.DPAPI, passphraseKind, null );
            // The checksum is CheckValue encrypted under the encryption key; VerifyChecksum later
            // tests a candidate key by decrypting it.
            newContainer.kbw( Crypto.Encrypt( masterKey, encryptionKey ), Crypto.Encrypt( encryptionKey, CheckValue ) );
            newContainer.kbv( encryptionKey );

            // A false result from kcg throws ContainerSaveException.
            if ( !newContainer.kcg( fileName ) )
            {
                throw ContainerSaveException.Create( fileName );
            }
        }


        /// <summary>
        /// Writes a copy of this container to another file, with the given encryption key wrapped
        /// under this container's master key. Unlike Create, it does not reject a file that already
        /// exists. The master key entry is copied as it is, so a DPAPI master key in the copy opens
        /// only where that blob unprotects.
        /// </summary>
        public void ExportContainer( string path, byte[] encryptionKey )
        {
            if ( String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException(
                    Texts.KeyManagementNoContainerProvided );
            }

            if ( !Directory.Exists( Path.GetDirectoryName( path )))
            {
                throw new DirectoryNotFoundException(
                    Path.GetDirectoryName( path ) );
            }

            string fileName = GetContainerFileName( path );
            if ( !KeyContainer.kci( fileName ) )
            {
                throw new IOException( Texts.KeyManagementCannotCreateContainer1 +
                    fileName + Texts.KeyManagementCannotCreateContainer2 );
            }

            // Built from the text form of the current container, so every entry not set below
            // matches the original.
            KeyContainer exported = KeyContainer.kcl( container.ToString() );
            // Throws if the master key is lost.
            byte[] masterKey = DecryptKey( container.EncryptedMasterKey );
            exported.kbw( Crypto.Encrypt( masterKey, encryptionKey ),
                Crypto.Encrypt( encryptionKey, CheckValue ) );
            exported.kbv( encryptionKey );

            if ( !exported.kcg( fileName ) )
            {
                throw ContainerSaveException.Create( fileName );
            }
        }


        /// <summary>
        /// Uses a fresh 32-byte encryption key, so the exported file holds a different encryption
        /// key from the current container.
        /// </summary>
        public void ExportContainer( string path )
        {
            ExportContainer( path, GetRandomBytes( 32 ) );
        }


        /// <summary>
        /// Passes the decrypted encryption key to kbv on a copy and writes it without raising
        /// ContainerChanged; throws if the encryption key entry cannot be decrypted.
        /// </summary>
        public void UpdateEncryptionKeyInfo()
        {
            UpdateContainer( ApplyEncryptionKey, null, false );
        }


        /// <summary>
        /// False when there is no container or no passphrase entry, because the nullable kind is
        /// then null.
        /// </summary>
        public bool IsProductKeyPassphrase()
        {
            return ( GetPassphraseKind() == PassphraseKind.ProductKey );
        }


        private PassphraseKind? GetPassphraseKind()
        {
            return ( container?.EncryptedPassphrase?.PassphraseKind );
        }


        /// <summary>
        /// Braced 38-character GUID text; null when there is no container or no id.
        /// </summary>
        public string GetMasterKeyId()
        {
            Guid? masterKeyId = container?.MasterKeyId;
            return ( masterKeyId?.ToString("B") );
        }


        /// <summary>
        /// Same braced format; null when the passphrase entry has no id.
        /// </summary>
        public string GetPassphraseId()
        {
            return ( container.EncryptedPassphrase.Id?.ToString("B") );
        }


        /// <summary>
        /// Empty input stores an empty array, which TryDecryptKey treats as having no recovery
        /// passphrase.
        /// </summary>
        public void SetRecoveryPassphrase( string passphrase )
        {
            recoveryPassphrase = String.IsNullOrEmpty(passphrase) ?
                new Byte[0] :
                Encoding.UTF8.GetBytes(passphrase);
        }


        /// <summary>
        /// Checks only that the code decrypts the recovery entry; the result is not checked against
        /// the encryption key checksum.
        /// </summary>
        public bool IsValidRecoveryCode( string recoveryCode )
        {
            return ( IsValidRecoveryCode( Encoding.UTF8.GetBytes( recoveryCode ) ) );
        }


        private bool IsValidRecoveryCode( byte[] recoveryCode )
        {
            byte[] masterKey;
            return ( Crypto.TryDecrypt(recoveryCode, container.EncryptedRecoveryKey.Key, out masterKey ) );
        }


        /// <summary>
        /// The id stays in the field until the next ResetPassphrase stores it with the new
        /// passphrase and clears it.
        /// </summary>
        public Guid NewPassphraseId()
        {
            passphraseId = Guid.NewGuid();
            return ( passphraseId.Value );
        }


        public void ClearPassphraseId()
        {
            passphraseId = null;
        }


        /// <summary>
        /// Sets a new passphrase after proving access to the master key. Without a recovery entry,
        /// the master key is read according to its stored mode; with one, the recovery code must
        /// open it. An empty passphrase selects the in-memory product key with kind ProductKey, and
        /// throws if that is unset too. passphraseId is cleared in every case.
        /// </summary>
        public void ResetPassphrase( string passphrase, string recoveryCode )
        {
            try
            {
                byte[] masterKey;
                // Without a recovery entry, the master key is read according to its stored mode.
                if ( container?.EncryptedRecoveryKey?.Key == null )
                {
                    if ( !TryDecryptKey( container.EncryptedMasterKey,
                            out masterKey ) )
                    {
                        throw new Exception(
                            rh.KeyManagementCannotDecryptPassphrase );
                    }
                }
                else
                {
                    if ( string.IsNullOrEmpty(recoveryCode) )
                    {
                        throw new ArgumentNullException(
                            Texts.KeyManagementNoRecoveryCodeProvided );
                    }
                    // A wrong code is reported as UserErrorException, not as a false result.
                    if ( !Crypto.TryDecrypt( Encoding.UTF8.GetBytes(recoveryCode),
                            container.EncryptedRecoveryKey.Key, out masterKey ) )
                    {
                        throw new UserErrorException( rh.KeyManagementWrongRecoveryKey );
                    }
                }

                byte[] passphraseBytes;
                PassphraseKind passphraseKind;
                if ( !String.IsNullOrEmpty(passphrase) )
                {
                    passphraseBytes = Encoding.UTF8.GetBytes( passphrase );
                    passphraseKind = PassphraseKind.Untyped;
                }
                else
                {
                    passphraseBytes = productKey;
                    passphraseKind = PassphraseKind.ProductKey;
                }
                if ( ( passphraseBytes == null ) || ( passphraseBytes.Length == 0 ) )
                {
                    throw new ArgumentException(
                        Texts.KeyManagementNoPassphraseProvided );
                }
                // The new passphrase is stored DPAPI-protected with its kind and the pending id,
                // and the master key is encrypted under it for the recovery entry.
                UpdateContainer( newContainer =>
                {
                    newContainer.kbr( Crypto.Protect( passphraseBytes ), KeyMode.DPAPI, passphraseKind,
                        passphraseId );
                    newContainer.kbp( Crypto.Encrypt( passphraseBytes, masterKey ), KeyMode.Passphrase );
                }, null, true );
            }
            finally
            {
                ClearPassphraseId();
            }
        }


        /// <summary>
        /// Empty string when no product key is set; otherwise the bytes decoded as UTF-8.
        /// </summary>
        public string GetProductKey()
        {
            return ( ( ( productKey == null ) || ( productKey.Length == 0 ) ) ?
                String.Empty :
                Encoding.UTF8.GetString( productKey ) );
        }


        /// <summary>
        /// Changes memory only, never the container. Null and empty input are rejected with
        /// different exception types.
        /// </summary>
        public void SetProductKey( string newProductKey )
        {
            if ( newProductKey == null )
            {
                throw new ArgumentNullException(Texts.NoValue);
            }
            if ( newProductKey.Length == 0 )
            {
                throw new ArgumentOutOfRangeException(Texts.NoValue);
            }
            productKey = Encoding.UTF8.GetBytes( newProductKey );
        }


        /// <summary>
        /// When the passphrase is absent or of kind ProductKey, the passphrase and recovery entries
        /// are rebuilt from the new product key, and the field is set only after the write
        /// succeeds, so a failed write keeps the old product key. A passphrase of another kind is
        /// left alone, and only the field changes.
        /// </summary>
        public void ChangeProductKey(string newProductKey)
        {
            if (string.IsNullOrEmpty(newProductKey))
            {
                throw new ArgumentException(Texts.NoValue);
            }
            byte[] productKeyBytes = Encoding.UTF8.GetBytes(newProductKey);

            PassphraseKind? passphraseKind = GetPassphraseKind();
            if ( ( passphraseKind == null ) || ( passphraseKind == PassphraseKind.ProductKey ) )
            {
                // Throws before any write if the master key is lost.
                byte[] masterKey = DecryptKey(container.EncryptedMasterKey);
                UpdateContainer(newContainer =>
                {
                    newContainer.kbr(Crypto.Protect(productKeyBytes), KeyMode.DPAPI,
                        PassphraseKind.ProductKey, null);
                    newContainer.kbp(Crypto.Encrypt(productKeyBytes, masterKey), KeyMode.Passphrase);
                },
                    () =>
                    {
                        productKey = productKeyBytes;
                    }, true);
            }
            else
            {
                productKey = productKeyBytes;
            }
        }


        /// <summary>
        /// Empty string when the password is unset or was cleared by RemovePassword.
        /// </summary>
        public string GetPassword()
        {
            return ( ( ( masterKeyPassword == null ) || ( masterKeyPassword.Length == 0 ) ) ?
                String.Empty :
                Encoding.UTF8.GetString( masterKeyPassword ) );
        }


        /// <summary>
        /// Rejects null and empty text; the bytes overload below accepts an empty array, which
        /// ProtectMasterKey treats as unset.
        /// </summary>
        public void SetPassword( string newPassword )
        {
            if(string.IsNullOrEmpty(newPassword))
            {
                throw new ArgumentNullException(Texts.NoValue);
            }
            SetPassword( Encoding.UTF8.GetBytes(newPassword) );
        }


        public void SetPassword(byte[] passwordBytes)
        {
            if (passwordBytes == null)
            {
                throw new ArgumentNullException(Texts.NoValue);
            }
            masterKeyPassword = passwordBytes;
        }


        /// <summary>
        /// Runs copy, change, write, swap: kcc is called on the current container, modify changes
        /// the result, and kcg with containerPath must return true before the field is replaced.
        /// modify runs before the swap, so lambdas that read container see the old state. On a
        /// false result nothing is replaced, onSaved does not run, and ContainerSaveException is
        /// thrown; an exception from modify also leaves the field unchanged.
        /// </summary>
        private void UpdateContainer( Action<KeyContainer> modify,
            Action onSaved = null,
            bool raiseEvent = true  )
        {
            KeyContainer newContainer = container.kcc();
            modify?.Invoke( newContainer );

            if ( newContainer.kcg( containerPath ) )
            {
                container = newContainer;
                // onSaved runs before the event, so in-memory secrets are already updated when
                // handlers see the change.
                onSaved?.Invoke();
                if (raiseEvent)
                {
                    ContainerChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                throw ContainerSaveException.Create(containerPath);
            }
        }

        /// <summary>
        /// Sets or changes the password that encrypts the master key. If the new and old passwords
        /// are equal, it returns at once without checking the mode. An Unprotected container with
        /// no old password switches to Password mode; any other mode than Password throws. In
        /// Password mode the master key comes from the old password, or, when that is empty, from
        /// the recovery passphrase through the recovery entry.
        /// </summary>
        public void ChangePassword(string password, string oldPassword)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException(Texts.NoValue);
            }

            if (password == oldPassword)
            {
                return;
            }

            // Example: ChangePassword("a", null) on an Unprotected container encrypts the plain
            // master key under "a", and after the write sets masterKeyPassword so later decrypts
            // succeed.
            if (container.EncryptedMasterKey.Mode == KeyMode.Unprotected &&
                string.IsNullOrEmpty(oldPassword))
            {
                byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
                byte[] masterKey = DecryptKey(container.EncryptedMasterKey);
                UpdateContainer(newContainer => newContainer.kbm(Crypto.Encrypt(passwordBytes, masterKey), 
                    KeyMode.Password), 
                    () => masterKeyPassword = passwordBytes);
            }
            else if (container.EncryptedMasterKey.Mode != KeyMode.Password)
            {
                throw new InvalidOperationException(Texts.AcnOnlyWithPasswordProtection);
            }
            else
            {
                byte[] masterKey;

                // A wrong old password makes TryDecrypt fail on padding or on the salt check, and
                // is reported as a user error.
                if (!string.IsNullOrEmpty(oldPassword))
                {
                    if (!Crypto.TryDecrypt(
                        Encoding.UTF8.GetBytes(oldPassword),
                        container.EncryptedMasterKey.Key, out masterKey))
                    {
                        throw new UserErrorException(rh.KeyManagementWrongPassword);
                    }
                }
                else
                {
                    // Without a recovery passphrase, and with no old password, there is nothing to
                    // prove access with, so it throws.
                    if (recoveryPassphrase == null)
                    {
                        throw new ArgumentException(rh.KeyManagementNoPasswordProvided);
                    }
                    else if (!Crypto.TryDecrypt(recoveryPassphrase,
                        container.EncryptedRecoveryKey.Key, out masterKey))
                    {
                        throw new UserErrorException(rh.KeyManagementWrongRecoveryKey);
                    }
                }

                // The password field changes only after a successful write, so a failed save keeps
                // the old password matching the old container.
                byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
                UpdateContainer(newContainer => newContainer.kbm(Crypto.Encrypt(passwordBytes, masterKey),
                    KeyMode.Password), () => masterKeyPassword = passwordBytes);
            }
        }


        /// <summary>
        /// Checks the current password against the stored entry, then stores the master key plain
        /// in Unprotected mode. After the write it sets masterKeyPassword to null, which
        /// GetPassword and ProtectMasterKey treat as unset.
        /// </summary>
        public void RemovePassword( string currentPassword )
        {
            if(string.IsNullOrEmpty(currentPassword))
            {
                throw new ArgumentNullException(rh.KeyManagementNoPasswordProvided);
            }
            if (container.EncryptedMasterKey.Mode != KeyMode.Password)
            {
                throw new InvalidOperationException(Texts.AcnOnlyWithPasswordProtection);
            }
            byte[] masterKey;
            if (!Crypto.TryDecrypt(
                        Encoding.UTF8.GetBytes(currentPassword),
                        container.EncryptedMasterKey.Key, out masterKey))
            {
                throw new UserErrorException(rh.KeyManagementWrongPassword);
            }

            UpdateContainer(newContainer => newContainer.kbm( masterKey, KeyMode.Unprotected), () => 
                masterKeyPassword = null);
        }


        /// <summary>
        /// Length of the clear salt at the start of every Crypto.Encrypt output, and of the copy
        /// placed inside the ciphertext.
        /// </summary>
        public static int SaltLength
        {
            get
            {
                return 16;
            }
        }


        public string GetBase64EncryptionKey( string path )
        {
            return ( Convert.ToBase64String(
                GetEncryptionKey( path ) ) );
        }


        /// <summary>
        /// Reads another container by path and returns its encryption key, using this instance's
        /// secrets where needed (see TryGetEncryptionKey); throws when no route works.
        /// </summary>
        public byte[] GetEncryptionKey( string path )
        {
            KeyContainer other = KeyContainer.kcf( GetContainerFileName( path ) );
            byte[] encryptionKey;
            if ( !TryGetEncryptionKey( other, out encryptionKey ) )
            {
                throw new Exception( rh.EncryptionKeyRecoveryFailed );
            }

            return ( encryptionKey );
        }


        /// <summary>
        /// Decrypts the entry in its own mode without checking the checksum, throws on failure, and
        /// decrypts again on every read.
        /// </summary>
        public byte[] DecryptedEncryptionKey
        {
            get
            {
                return DecryptKey(container.EncryptedEncryptionKey);
            }
        }


        public string Base64EncodedDecryptedEncryptionKey
        {
            get
            {
                return Convert.ToBase64String(
                    DecryptKey(container.EncryptedEncryptionKey));
            }
        }


        /// <summary>
        /// Looks only at this instance's container; on failure it returns false with a null key.
        /// </summary>
        public bool TryGetBase64EncryptionKey( out string base64Key )
        {
            byte[] encryptionKey;
            if ( TryGetEncryptionKey( out encryptionKey ) )
            {
                base64Key = Convert.ToBase64String( encryptionKey );
                return ( true );
            }
            else
            {
                base64Key = null;
                return ( false );
            }
        }


        /// <summary>
        /// If the file is missing, it returns without doing anything. Otherwise the other
        /// container's encryption key is recovered, using the recovery code if given. When kce
        /// against this container returns true, the key is passed to kbv and the file is written
        /// back. Otherwise ExportContainer rewrites the file from this container's entries, with
        /// the recovered key wrapped under this master key.
        /// </summary>
        public void ImportContainer( string path,
            string recoveryCode = null )
        {
            string fileName = GetContainerFileName( path );
            if ( !File.Exists( fileName ) )
            {
                return;
            }

            KeyContainer other = KeyContainer.kcf( fileName );
            byte[] encryptionKey = null;
            if ( !TryGetEncryptionKey( other, out encryptionKey, recoveryCode ) )
            {
                throw new EncryptionKeyRecoveryException( rh.EncryptionKeyRecoveryFailed );
            }
            else if ( other.kce( container ) )
            {
                other.kbv( encryptionKey );
                if ( !other.kcg( fileName ) )
                {
                    throw ContainerSaveException.Create( fileName );
                }
            }
            else
            {
                ExportContainer( path, encryptionKey );
            }
        }


        /// <summary>
        /// Rebuilds lost pieces from what survives among the master key entry, the DPAPI-stored
        /// passphrase and the recovery entry. Returns false when too much is lost, and true when
        /// nothing needed repair or the repaired container was verified and written; a failed write
        /// throws. The product key passed here is used only as bytes and is not stored in the
        /// productKey field.
        /// </summary>
        public bool Repair( string currentProductKey )
        {
            if ( currentProductKey == null )
            {
                throw new ArgumentNullException( "newPassphrase" );
            }

            byte[] productKeyBytes = Encoding.UTF8.GetBytes( currentProductKey );
            byte[] masterKey;
            bool masterKeyAvailable = TryDecryptKey( container.EncryptedMasterKey, out masterKey );

            byte[] passphrase;
            byte[] recoveredMasterKey;
            bool recoveryKeyValid;
            // The passphrase counts as available only if DPAPI unprotects it, whatever mode the
            // entry records.
            bool passphraseAvailable = Crypto.TryUnprotect( container.EncryptedPassphrase.Key,
                    out passphrase );
            // The recovery entry counts as valid when the passphrase decrypts it, or, if the
            // passphrase is lost and was a product key, when the given product key does.
            if ( passphraseAvailable )
            {
                recoveryKeyValid = Crypto.TryDecrypt( passphrase, container.EncryptedRecoveryKey.Key, out recoveredMasterKey );
            }
            else if ( container.EncryptedPassphrase.PassphraseKind == PassphraseKind.ProductKey )
            {
                recoveryKeyValid = Crypto.TryDecrypt( productKeyBytes, container.EncryptedRecoveryKey.Key, out recoveredMasterKey );
            }
            else
            {
                DebugLog.hbl("Encrypted and product key both lost");
                return ( false );
            }

            // With neither the master key nor a recovered master key there is nothing to rebuild
            // from. Past this point a false recoveryKeyValid implies masterKeyAvailable, so
            // masterKey is set wherever it is used below.
            if ( !masterKeyAvailable && !recoveryKeyValid )
            {
                DebugLog.hbl( "KeyManagement: Neither the DPAPI-protected passphrase is available, nor is the product key valid as passphrase" );
                return ( false );
            }

            // Changes go to a copy from kcc; the field stays untouched until the copy is verified
            // and written.
            KeyContainer repaired = container.kcc();
            if ( !masterKeyAvailable )
            {
                DebugLog.hbk( "Master key is already gone for some other reason, rebuilding it with the recovery key." );
                if ( recoveryKeyValid )
                {
                    // Uses the same mode as the lost entry; in Password mode this needs
                    // masterKeyPassword.
                    KeyMode mode = repaired.EncryptedMasterKey.Mode;
                    byte[] protectedMasterKey = ProtectMasterKey( mode, recoveredMasterKey );
                    repaired.kbm( protectedMasterKey, mode );
                }
                else
                {
                    DebugLog.hbl( "Master key was already lost, and there's no recovery key provided, so passphrase cannot be changed" );
                    return ( false );
                }
            }

            // A lost passphrase can be rebuilt only if it was the product key; a user passphrase
            // cannot be recreated, so repair returns false.
            if ( !passphraseAvailable )
            {
                DebugLog.hbk( "Recovery key regeneration needed since it is already lost." );
                PassphraseKind? passphraseKind = repaired.EncryptedPassphrase.PassphraseKind;
                if ( passphraseKind == PassphraseKind.ProductKey )
                {
                    repaired.kbr( Crypto.Protect( productKeyBytes ), KeyMode.DPAPI,
                        PassphraseKind.ProductKey, null );
                    // If the product key did not open the old recovery entry, a new one is made
                    // from it with the available master key.
                    if ( !recoveryKeyValid )
                    {
                        DebugLog.hbk( "Rebuilding the recovery key from the product key." );
                        repaired.kbp( Crypto.Encrypt( productKeyBytes, masterKey ),
                            KeyMode.Passphrase );
                    }
                }
                else
                {
                    DebugLog.hbl( "Passphrase had been set and was lost, so it cannot be recovered at this point." );
                    return ( false );
                }
            }
            else if ( !recoveryKeyValid )
            {
                DebugLog.hbk( "Recovery key regeneration needed since it is already lost." );
                // The passphrase is readable but the recovery entry is not, so the master key is
                // encrypted under the passphrase again.
                repaired.kbp( Crypto.Encrypt( passphrase, masterKey ),
                    KeyMode.Passphrase );
            }

            // Example: on a new machine both DPAPI blobs fail. With kind ProductKey and a matching
            // product key, recoveryKeyValid is true, the master key is protected again, the
            // passphrase is stored again, and the copy is verified and written here.
            if ( !masterKeyAvailable || !recoveryKeyValid || !passphraseAvailable )
            {
                // Verify tries this instance's keys first and then the copy's own entries, and
                // requires the checksum to match, so a rebuilt master key that does not fit is
                // refused before writing.
                if ( !Verify( repaired ) )
                {
                    DebugLog.hbl( "Container seems corrupt, recovery impossible" );
                    return ( false );
                }

                if ( repaired.kcg( containerPath ) )
                {
                    container = repaired;
                    DebugLog.hbk( "Container needed repairs." );
                    ContainerChanged?.Invoke( this, EventArgs.Empty );
                }
                else
                {
                    throw ContainerSaveException.Create( containerPath );
                }
            }

            return ( true );
        }


        /// <summary>
        /// Keeps a ProductKey-kind passphrase in step with a new product key. Returns false if the
        /// DPAPI-stored passphrase or the master key cannot be read. Returns true without writing
        /// when the kind is not ProductKey or the bytes already match. The productKey field is not
        /// changed.
        /// </summary>
        public bool UpdateProductKeyPassphrase( string newProductKey )
        {
            if ( newProductKey == null )
            {
                throw new ArgumentNullException( "newPassphrase" );
            }

            byte[] productKeyBytes = Encoding.UTF8.GetBytes( newProductKey );
            byte[] passphrase;
            if(!Crypto.TryUnprotect(container.EncryptedPassphrase.Key, out passphrase))
            {
                DebugLog.hbl("Cannot decrypt passphrase");
                return ( false );
            }

            if ( container.EncryptedPassphrase.PassphraseKind !=
                    PassphraseKind.ProductKey )
            {
                return ( true );
            }
            // Compares the two byte arrays by content, not by reference.
            if ( !StructuralComparisons.StructuralEqualityComparer.Equals(
                    passphrase, productKeyBytes ) )
            {
                byte[] masterKey;
                if ( !TryDecryptKey( container.EncryptedMasterKey, out masterKey ) )
                {
                    DebugLog.hbl( "Cannot decrypt master key" );
                    return ( false );
                }

                UpdateContainer( newContainer =>
                {
                    newContainer.kbr( Crypto.Protect( productKeyBytes ),
                        KeyMode.DPAPI, PassphraseKind.ProductKey, null );
                    newContainer.kbp( Crypto.Encrypt( productKeyBytes, masterKey ), KeyMode.Passphrase );
                }, delegate { DebugLog.hbk( "Changing passphrase due to passphrase kind change to ProductKey" ); } );
            }
            return ( true );
        }


        /// <summary>
        /// True when the encryption key of the given container, or of this one when null, can be
        /// opened and passes its checksum.
        /// </summary>
        public bool Verify( KeyContainer other = null )
        {
            byte[] encryptionKey;
            return ( TryGetEncryptionKey( other ?? container, out encryptionKey, null ) );
        }


        public bool TryGetEncryptionKey( out byte[] encryptionKey )
        {
            return ( TryGetEncryptionKey( container, out encryptionKey, null ) );
        }


        /// <summary>
        /// Tries a fixed sequence of routes to source's encryption key and stops at the first key
        /// that passes the checksum. First the recovery code against source's recovery entry. For a
        /// foreign source, next this instance's master key, this instance's recovered master key,
        /// and this instance's passphrase against source's recovery entry. Last, source's own
        /// master key and recovery entries. TryDecryptKey in Passphrase or MasterKey mode always
        /// reads this instance's container, never source.
        /// </summary>
        internal bool TryGetEncryptionKey( KeyContainer source, out byte[] encryptionKey,
            string recoveryCode = null  )
        {
            byte[] masterKey = null;
            byte[] recoveredMasterKey = null;
            if ( !String.IsNullOrEmpty(recoveryCode) &&
                    Crypto.TryDecrypt( Encoding.UTF8.GetBytes(recoveryCode), source.EncryptedRecoveryKey.Key,
                        out recoveredMasterKey ) &&
                    TryDecryptEncryptionKey( recoveredMasterKey, source.EncryptedEncryptionKey, out encryptionKey ) )
            {
                return ( true );
            }
            // Reference comparison: for this instance's own container, the foreign-source routes
            // are skipped.
            if ( source != container )
            {
                if (TryDecryptKey(container.EncryptedMasterKey, out masterKey)
                        && TryDecryptEncryptionKey(masterKey, source.EncryptedEncryptionKey, out encryptionKey))
                {
                    return (true);
                }

                if (container.EncryptedRecoveryKey != null)
                {
                    // The != test compares array references, not contents.
                    if (TryDecryptKey(container.EncryptedRecoveryKey, out recoveredMasterKey) &&
                        masterKey != recoveredMasterKey && TryDecryptEncryptionKey(recoveredMasterKey, source.EncryptedEncryptionKey, out encryptionKey))
                    {
                        return (true);
                    }

                    byte[] passphrase = null;
                    KeyContainer.acp encryptedPassphrase = container.EncryptedPassphrase;
                    if (encryptedPassphrase != null
                            && TryDecryptKey(encryptedPassphrase, out passphrase)
                            && Crypto.TryDecrypt(passphrase, source.EncryptedRecoveryKey.Key, out recoveredMasterKey)
                            && masterKey != recoveredMasterKey
                            && TryDecryptEncryptionKey(recoveredMasterKey, source.EncryptedEncryptionKey, out encryptionKey))
                    {
                        return (true);
                    }
                }
            }
            if ( TryDecryptKey( source.EncryptedMasterKey, out masterKey ) &&
                    TryDecryptEncryptionKey( masterKey, source.EncryptedEncryptionKey, out encryptionKey ) )
            {
                return ( true );
            }
            // In Passphrase mode, the passphrase for source's recovery entry comes from this
            // instance's container or from the recovery passphrase.
            if ( TryDecryptKey( source.EncryptedRecoveryKey, out recoveredMasterKey ) &&
                    ( masterKey != recoveredMasterKey ) && TryDecryptEncryptionKey( recoveredMasterKey,
                        source.EncryptedEncryptionKey, out encryptionKey ) )
            {
                return ( true );
            }

            encryptionKey = null;
            return ( false );
        }


        /// <summary>
        /// A key that decrypts the entry is accepted only if it also decrypts the entry's checksum
        /// back to CheckValue.
        /// </summary>
        internal static bool TryDecryptEncryptionKey( byte[] masterKey, KeyContainer.acp encryptedKey,
            out byte[] encryptionKey )
        {
            if ( ( Crypto.TryDecrypt( masterKey, encryptedKey.Key,
                        out encryptionKey ) )
                    && ( VerifyChecksum( encryptionKey, encryptedKey.Checksum ) ) )
            {
                return ( true );
            }
            return ( false );
        }


        /// <summary>
        /// The checksum is CheckValue encrypted under the encryption key, so decrypting it with a
        /// candidate and comparing contents tests the candidate. A wrong key usually throws during
        /// decryption, which becomes false.
        /// </summary>
        internal static bool VerifyChecksum( byte[] encryptionKey,
            byte[] checksum )
        {
            try
            {
                return ( StructuralComparisons.StructuralEqualityComparer.Equals(
                    Crypto.Decrypt( encryptionKey, checksum ), CheckValue ) );
            }
            catch ( CryptographicException )
            {
                return false;
            }
        }


        /// <summary>
        /// Returns hu.aco.kbd for the key, the salt and 32. Encrypt and Decrypt pass the same key
        /// and the salt stored in the data, and the result becomes the AES key.
        /// </summary>
        internal static byte[] DeriveKey( byte[] key, byte[] salt )
        {
            return ( hu.aco.kbd( key, salt, 32 ) );
        }


        /// <summary>
        /// Counts of 8 or less throw; the callers here ask for 15, 16 or 32 bytes.
        /// </summary>
        private static byte[] GetRandomBytes( int count )
        {
            if ( count <= 8 )
            {
                throw new ArgumentOutOfRangeException(
                    Texts.KeyManagementBadRandomNumberCount);
            }

            return ( hu.aco.kbc( count ) );
        }


        public static byte[] GenerateKey()
        {
            return GetRandomBytes(32);
        }


        /// <summary>
        /// A path without an extension gets the resource extension appended; an existing extension
        /// is replaced. Example: a path ending in keys.dat ends in keys followed by the resource
        /// extension.
        /// </summary>
        public static string AddContainerExtension( string path )
        {
            return ( ( String.IsNullOrEmpty( Path.GetExtension( path ) ) ) ?
                path + Resources.UIResources.FileExtension :
                Path.ChangeExtension( path, Resources.UIResources.FileExtension ) );
        }


        /// <summary>
        /// Needs both a file name and a directory part. Example: a bare name such as keys has no
        /// directory and throws; a path ending in a separator has no file name and throws.
        /// </summary>
        public static string GetContainerFileName( string path )
        {
            if ( String.IsNullOrWhiteSpace(
                    Path.GetFileName( path ) ) )
            {
                throw new ArgumentOutOfRangeException( Texts.KeyManagementNoContainerProvided,
                    Texts.KeyManagementNoFilename );
            }
            else if ( String.IsNullOrWhiteSpace(
                    Path.GetDirectoryName(path ) ) )
            {
                throw new ArgumentOutOfRangeException( Texts.KeyManagementNoContainerProvided,
                    Texts.KeyManagementInvalidPath );
            }
            return ( AddContainerExtension( path ) );
        }


        /// <summary>
        /// Builds an instance around a container already in memory, with the product key set and
        /// containerPath left null; SetProductKey throws on null or empty input.
        /// </summary>
        private static KeyManagement FromContainer( KeyContainer source,
            string currentProductKey )
        {
            KeyManagement keyManagement = new KeyManagement();
            keyManagement.container = source;
            keyManagement.SetProductKey( currentProductKey );

            return ( keyManagement );
        }


        public bool MasterKeyIsPasswordProtected
        {
            get
            {
                return container.EncryptedMasterKey.Mode ==
                    KeyMode.Password;
            }
        }


        /// <summary>
        /// With protect false, an empty array goes into the DPAPI passphrase slot; it cannot be
        /// unprotected later, so Passphrase-mode decryption then needs SetRecoveryPassphrase. The
        /// master key is decrypted before the update, so a lost master key throws without writing.
        /// Returns the new id in braced form.
        /// </summary>
        private string CreatePassphrase( bool protect, string passphrase )
        {
            byte[] protectedPassphrase = new byte[ 0 ];
            if ( protect )
            {
                protectedPassphrase = Crypto.Protect(
                    Encoding.UTF8.GetBytes( passphrase ) );
            }
            byte[] masterKey = DecryptKey( container.EncryptedMasterKey );
            Guid newPassphraseId = Guid.NewGuid();
            UpdateContainer( newContainer =>
            {
                newContainer.kbr( protectedPassphrase, KeyMode.DPAPI, PassphraseKind.Untyped, newPassphraseId );
                newContainer.kbp( Crypto.Encrypt( Encoding.UTF8.GetBytes( passphrase ),
                    masterKey ), KeyMode.Passphrase );
            } );
            return ( newPassphraseId.ToString( "B" ) );
        }


        /// <summary>
        /// The id and the generated passphrase both go into dm.anx; the passphrase is not kept in
        /// this instance.
        /// </summary>
        public dm.anx CreateNewPassphrase( bool secure )
        {
            string passphrase = GeneratePassphrase();
            return ( new dm.anx( CreatePassphrase( secure, passphrase ), passphrase ) );
        }


        /// <summary>
        /// Rejects whitespace-only passwords, requires an Unprotected master key and a recovery
        /// entry, then takes the Unprotected branch of ChangePassword.
        /// </summary>
        public void ProtectWithPassword( string newPassword )
        {
            if ( String.IsNullOrWhiteSpace(newPassword) )
            {
                throw new ArgumentOutOfRangeException( "password",
                    Texts.KeyManagementPasswordNeeded );
            }

            if ( container.EncryptedMasterKey.Mode != KeyMode.Unprotected )
            {
                throw new InvalidOperationException(
                    Texts.KeyManagementMasterIskeyAlreadyPasswordProtected );
            }
            else if ( container.EncryptedRecoveryKey?.Key == null )
            {
                throw new InvalidOperationException( "No recovery key to set password with" );
            }

            ChangePassword( newPassword, null );
        }


        /// <summary>
        /// Reads DecryptedEncryptionKey from the container field, which during UpdateContainer
        /// still holds the old container.
        /// </summary>
        private void ApplyEncryptionKey( KeyContainer target )
        {
            target.kbv( DecryptedEncryptionKey );
        }


        [ExcludeFromCodeCoverage]
        public sealed class EncryptionKeyRecoveryException : Exception
        {
            public EncryptionKeyRecoveryException()
            {
            }
            public EncryptionKeyRecoveryException(String message)
                : base(message)
            {
            }

        }


        [ExcludeFromCodeCoverage]
        public sealed class KeyManagementException : Exception
        {
            public KeyManagementException()
            {
            }
            public KeyManagementException( String message )
                : base( message )
            {
            }
        }


        [ExcludeFromCodeCoverage]
        public sealed class ContainerSaveException : Exception
        {
            public ContainerSaveException()
            {
            }
            public ContainerSaveException( String message )
                : base( message )
            {
            }

            /// <summary>
            /// The message is the path placed between two resource texts.
            /// </summary>
            public static ContainerSaveException Create( string path )
            {
                return new ContainerSaveException( rh.KeyManagementContainerReplaceFailed +
                    path + rh.KeyManagementContainerReplaceInstructions );
            }
        }


        internal sealed class Crypto
        {
            /// <summary>
            /// Output layout: 16-byte salt, 16-byte IV, then the AES ciphertext of the salt
            /// followed by the data. Example: 32 data bytes give 48 plaintext bytes, padded to 64,
            /// so the output is 96 bytes.
            /// </summary>
            internal static byte[] Encrypt( byte[] key, byte[] data )
            {
                if ( key == null )
                {
                    throw new ArgumentNullException( "key" );
                }
                if ( data == null )
                {
                    throw new ArgumentNullException( "data" );
                }

                byte[] salt = GetRandomBytes( SaltLength );
                byte[] iv = GetRandomBytes( 16 );
                // A fresh salt on every call means encrypting the same data twice gives different
                // output.
                key = DeriveKey( key, salt );
                using ( MemoryStream output = new MemoryStream() )
                {
                    output.Write( salt, 0, SaltLength );
                    output.Write( iv, 0, 16 );
                    using ( CryptoStream cryptoStream = CreateCryptoStream( output,
                            CryptoStreamMode.Write, key, iv ) )
                    {
                        // The salt is repeated inside the ciphertext so Decrypt can tell whether
                        // the key was right.
                        cryptoStream.Write( salt, 0, SaltLength );
                        cryptoStream.Write( data, 0, data.Length );
                        // Flushing writes the final padded block before the array is taken;
                        // without it the output would lack the last block.
                        cryptoStream.FlushFinalBlock();
                        return ( output.ToArray() );
                    }
                }
            }


            /// <summary>
            /// Reverses Encrypt: salt and IV come from the first 32 bytes, and the rest is
            /// decrypted. Example: 96 bytes give length 64; removing padding leaves 48, and
            /// dropping the 16-byte inner salt leaves 32.
            /// </summary>
            internal static byte[] Decrypt( byte[] key, byte[] data )
            {
                if ( key == null )
                {
                    throw new ArgumentNullException( "key" );
                }
                if ( data == null )
                {
                    throw new ArgumentNullException( "data" );
                }

                int length = data.Length - SaltLength - 16;
                byte[] salt = new Byte[ SaltLength ];
                Array.Copy( data, salt, SaltLength );
                byte[] iv = new Byte[ 16 ];
                Array.Copy( data, SaltLength, iv, 0, 16 );
                key = DeriveKey( key, salt );
                byte[] decrypted = new Byte[ length ];

                using ( MemoryStream input = new MemoryStream( data,
                        SaltLength + 16, length ) )
                {
                    using ( CryptoStream cryptoStream = CreateCryptoStream( input, CryptoStreamMode.Read,
                            key, iv ) )
                    {
                        // The count returned trims the buffer to the bytes actually produced,
                        // because padding makes the ciphertext longer than the plaintext.
                        int read = eq.xa.iyc( cryptoStream, decrypted, 0, length );
                        Array.Resize( ref decrypted, read );
                    }
                }

                // eq.vx.ipe gets the decrypted bytes and the clear salt. A false result throws
                // CryptographicException, the same type a padding error gives, so TryDecrypt
                // treats both failures alike.
                if ( !eq.vx.ipe( decrypted, salt, null ) )
                {
                    throw new CryptographicException(
                        "Data is not properly encrypted." );
                }

                // Skips the inner salt copy that Encrypt wrote before the data.
                byte[] plain = new Byte[ decrypted.Length - salt.Length ];
                Array.Copy( decrypted, salt.Length, plain, 0, plain.Length );
                return ( plain );
            }


            /// <summary>
            /// Uses machine scope with DpapiEntropy, so a blob written here unprotects only on the
            /// same machine and with the same entropy bytes.
            /// </summary>
            internal static byte[] Protect( byte[] data )
            {
                if ( data == null )
                {
                    throw new ArgumentNullException( "data" );
                }
                return ( ProtectedData.Protect( data, DpapiEntropy,
                    DataProtectionScope.LocalMachine ) );
            }


            /// <summary>
            /// Throws CryptographicException when the blob was made elsewhere or is damaged.
            /// </summary>
            internal static byte[] Unprotect( byte[] data )
            {
                if ( data == null )
                {
                    throw new ArgumentNullException( "data" );
                }
                return ( ProtectedData.Unprotect( data, DpapiEntropy,
                    DataProtectionScope.LocalMachine ) );
            }


            /// <summary>
            /// Only CryptographicException becomes false; null arguments and other exceptions from
            /// Decrypt still throw.
            /// </summary>
            public static bool TryDecrypt( byte[] key, byte[] data,
                out byte[] decrypted )
            {
                if ( key == null )
                {
                    throw new ArgumentNullException( "key" );
                }
                if ( data == null )
                {
                    throw new ArgumentNullException( "data" );
                }

                try
                {
                    decrypted = Decrypt( key, data );
                    return ( true );
                }
                catch ( CryptographicException )
                {
                    decrypted = null;
                    return ( false );
                }
            }


            public static bool TryUnprotect( byte[] data, out byte[] unprotected )
            {
                if ( data == null )
                {
                    throw new ArgumentNullException( "data" );
                }
                try
                {
                    unprotected = Unprotect( data );
                    return ( true );
                }
                catch ( CryptographicException )
                {
                    unprotected = null;
                    return ( false );
                }
            }


            /// <summary>
            /// Aes.Create defaults to CBC with PKCS7 padding, which the length arithmetic in
            /// Encrypt and Decrypt relies on; the IV must be exactly one 16-byte block.
            /// </summary>
            private static CryptoStream CreateCryptoStream( Stream stream,
                CryptoStreamMode mode, byte[] key, byte[] iv )
            {
                if ( stream == null )
                {
                    throw new ArgumentNullException( "stream" );
                }
                if ( key == null )
                {
                    throw new ArgumentNullException( "key" );
                }
                if ( iv == null )
                {
                    throw new ArgumentNullException( "iv" );
                }
                if ( iv.Length != 16 )
                {
                    throw new ArgumentOutOfRangeException( "iv" );
                }

                using ( Aes aes = Aes.Create() )
                {
                    aes.Key = key;
                    aes.IV = iv;

                    ICryptoTransform transform;
                    if ( mode == CryptoStreamMode.Write )
                    {
                        transform = aes.CreateEncryptor();
                    }
                    else
                    {
                        transform = aes.CreateDecryptor();
                    }

                    return ( new CryptoStream( stream, transform, mode ) );
                }
            }
        }
    }
}
