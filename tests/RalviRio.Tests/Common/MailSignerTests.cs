/*
 * Plays an export and an import with separate MailSigner instances in a temporary directory that
 * is deleted in the finally block. The exporter writes its public key file and a .sig file for one
 * message. The importer loads that key, matches its hash and verifies the message. The test then
 * alters the message, asks for a missing signature file, and tries a signer holding a different
 * key.
 */
using System.IO;
using System.Text;
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>A signed file-system export is checked on import: each message against its .sig file, with the
    /// public key the export saved.</summary>
    public class MailSignerTests
    {
        [Fact]
        public void ImportVerifiesTheExportsSignaturesAndRefusesAlteredMessages()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mailsigner-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string keyPath = Path.Combine(dir, "publickey.pem");
                string mail = Path.Combine(dir, "1.eml");
                byte[] data = Encoding.ASCII.GetBytes("Subject: signed\r\n\r\nbody\r\n");
                string exportHash;
                using (var exporter = new MailSigner())
                {
                    // The hash given out with the exported key is what the importer's
                    // GetPublicKeyHash must equal after loading the file.
                    exporter.ExportPublicKeyToFile(keyPath, out exportHash);
                    File.WriteAllBytes(mail, data);
                    // The signature is made over the same bytes just written to 1.eml, so
                    // verifying the file against it can succeed.
                    exporter.SignAndSaveSignature(data, mail + ".sig");
                }

                using (var importer = new MailSigner())
                {
                    importer.LoadPublicKeyFile(keyPath);
                    Assert.Equal(exportHash, importer.GetPublicKeyHash());
                    Assert.True(importer.Verify(mail, mail + ".sig"));

                    // Changing only the case of the body is enough to make verification fail.
                    File.WriteAllBytes(mail, Encoding.ASCII.GetBytes("Subject: signed\r\n\r\nBODY\r\n"));
                    Assert.False(importer.Verify(mail, mail + ".sig"));
                    // A missing signature file throws instead of returning false, and the
                    // exception names that file.
                    var missing = Assert.Throws<FileNotFoundException>(() => importer.Verify(mail, mail + ".none"));
                    Assert.Equal(mail + ".none", missing.FileName);
                }

                // a key of another export does not verify this export's signatures
                using (var other = new MailSigner())
                {
                    string otherHash;
                    other.ExportPublicKeyToFile(Path.Combine(dir, "other.pem"), out otherHash);
                    // The original bytes are written back first, so this failure comes from the
                    // other key alone and not from the altered body.
                    File.WriteAllBytes(mail, data);
                    Assert.NotEqual(exportHash, otherHash);
                    Assert.False(other.Verify(mail, mail + ".sig"));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
