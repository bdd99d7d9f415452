/*
 * Creates an archive key file from a temporary database path, changes its passphrase through one
 * KeyManager and reads the file again with another. The new passphrase is accepted, the old one is
 * refused, and the encryption key stays the same.
 */
using System;
using System.IO;
using System.Text;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Security;
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>The archive key file: created, its recovery passphrase changed and read back from disk.</summary>
    public class KeyManagerTests
    {
        static string NewDatabasePath()
        {
            // A fresh random directory per call gives each test its own database path, and with it
            // its own .key file beside it.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "RalviRio.fdb");
        }

        [Fact]
        public void ChangedPassphraseIsReadBackAndKeepsTheEncryptionKey()
        {
            string db = NewDatabasePath();
            KeyManager.CreateNewArchiveKeyFile(db, PassphraseKind.Untyped, Encoding.UTF8.GetBytes("old passphrase"));
            Assert.True(File.Exists(Path.ChangeExtension(db, ".key")));

            var keys = KeyManager.FromKeyFile(db);
            Assert.True(keys.TryGetEncryptionKey(out byte[] encryptionKey));
            // A wrong old passphrase must throw UserErrorException; only the following call with
            // the right one changes the passphrase.
            Assert.Throws<UserErrorException>(() => keys.ChangePassphrase("new passphrase", "wrong passphrase"));
            keys.ChangePassphrase("new passphrase", "old passphrase");

            var reread = KeyManager.FromKeyFile(db);
            Assert.True(reread.IsCorrectPassphrase("new passphrase"));
            Assert.False(reread.IsCorrectPassphrase("old passphrase"));
            Assert.True(reread.TryGetEncryptionKey(out byte[] rereadKey));
            // The passphrase guards the key without replacing it: the encryption key read before
            // the change equals the one read back from disk.
            Assert.Equal(encryptionKey, rereadKey);
            Assert.True(KeyContainer.AllowedToCreateKeyFile(Path.ChangeExtension(db, ".key")));
        }
    }
}
