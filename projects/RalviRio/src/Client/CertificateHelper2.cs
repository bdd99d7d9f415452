using System;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Validates the certificates of the server (accepted when valid, or when its thumbprint is the one accepted
/// before, e.g. --pkv3) and of outside servers (mail servers: valid, or any when policy errors are ignored).
/// </summary>
internal static class CertificateHelper2
{
    /// <summary>
    /// The thumbprint of the server certificate accepted for this process.
    /// </summary>
    public static string AcceptedThumbprint { get; private set; }

    /// <summary>
    /// Whether the server certificate was accepted because it is valid (no thumbprint needs passing on).
    /// </summary>
    public static bool ThumbprintImplicitlyAccepted { get; private set; }

    /// <summary>
    /// Why the last server certificate was refused, to show instead of the connection error.
    /// </summary>
    public static Exception LastCaughtCertificateValidationException { get; private set; }

    /// <summary>
    /// Starts the validation without asking the user: only valid certificates or the given thumbprint pass.
    /// </summary>
    public static void InitializeNonInteractive(ClientSettings settings, string acceptedThumbprint)
    {
        AcceptedThumbprint = TextNormalizer.Normalize(acceptedThumbprint);
        ThumbprintImplicitlyAccepted = false;
        LastCaughtCertificateValidationException = null;
    }

    public static RemoteCertificateValidationCallback GetRemoteCertificateValidationCallback()
    {
        return ValidateServerCertificate;
    }

    private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        string thumbprint = certificate == null ? null : new X509Certificate2(certificate).Thumbprint;
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            AcceptedThumbprint = thumbprint;
            ThumbprintImplicitlyAccepted = true;
            LastCaughtCertificateValidationException = null;
            return true;
        }

        if (thumbprint != null && string.Equals(thumbprint, AcceptedThumbprint, StringComparison.OrdinalIgnoreCase))
        {
            LastCaughtCertificateValidationException = null;
            return true;
        }

        LastCaughtCertificateValidationException = new AuthenticationException(
            "The server certificate " + (certificate?.Subject ?? string.Empty) + " (" + thumbprint + ") is not trusted: " + sslPolicyErrors + ".");
        return false;
    }

    /// <summary>
    /// The validation of an outside server's certificate: Common's CertificateHelper decides.
    /// </summary>
    public static RemoteCertificateValidationCallback GetExternalRemoteCertificateValidationCallback(bool ignoreSslPolicyErrors)
    {
        return CertificateHelper.GetExternalRemoteCertificateValidationCallback(ignoreSslPolicyErrors);
    }

    /// <summary>
    /// The same decision for the mail library's connections (IMAP, POP3, SMTP).
    /// </summary>
    public static Rebex.Net.ICertificateVerifier GetCertificateVerifier(bool ignoreSslPolicyErrors)
    {
        return CertificateHelper.GetCertificateVerifier(ignoreSslPolicyErrors);
    }
}
