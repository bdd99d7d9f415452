using System.Windows.Forms;
using Rebex.Security.Certificates;

namespace RalviRio.Client.CredentialManager;

/// <summary>
/// The Microsoft 365 credential dialog's certificate work: a new self-signed certificate (Common's CertificateFactory)
/// and saving its public part as a .cer file the user uploads to the app registration. (Common's CertificateHelper, the
/// outside servers' certificate decisions, is the one the rest of the client names.)
/// </summary>
internal static class CertificateHelper
{
    public static Certificate CreateNewSelfSignedCertificate(string subject, int lifetimeInDays)
    {
        return CertificateFactory.CreateNewSelfSignedCertificate(subject, lifetimeInDays);
    }

    /// <summary>
    /// Asks for a file name and writes the certificate there (DER, without its private key).
    /// </summary>
    public static void ExportAsCer(IWin32Window owner, Certificate certificate)
    {
        using (var dialog = new SaveFileDialog { Filter = "Certificate (*.cer)|*.cer", DefaultExt = "cer", FileName = "certificate.cer" })
        {
            if (dialog.ShowDialog(owner) == DialogResult.OK)
                certificate.Save(dialog.FileName, CertificateFormat.Der);
        }
    }
}
