/*
 * The server certificate in the local machine's personal certificate store: found by the configured
 * thumbprint for the TLS listeners, and installed or removed there by the Let's Encrypt renewal.
 */
using System;
using System.Security.Cryptography.X509Certificates;

internal static class CertificateStore
{
    public const string LetsEncryptCertificateFriendlyName = "RalviRio Server (Let's Encrypt)";

    public static X509Certificate2 GetEffectiveCertificateFromStore(string thumbprint)
    {
        return GetEffectiveCertificateFromStore(true, thumbprint);
    }

    /// <summary>
    /// Finds the certificate with the thumbprint and a private key. When there is none, throws if
    /// asked to and returns null otherwise.
    /// </summary>
    public static X509Certificate2 GetEffectiveCertificateFromStore(bool throwIfUnable, string thumbprintStr)
    {
        if (!string.IsNullOrEmpty(thumbprintStr))
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 certificate in store.Certificates.Find(X509FindType.FindByThumbprint, thumbprintStr, false))
                {
                    if (certificate.HasPrivateKey)
                    {
                        return certificate;
                    }
                }
            }
            finally
            {
                store.Close();
            }
        }

        if (throwIfUnable)
        {
            throw new InvalidOperationException("The server certificate with the thumbprint '" + thumbprintStr + "' was not found in the local machine's certificate store.");
        }
        return null;
    }

    public static void InstallCertificate(X509Certificate2 certificate)
    {
        X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadWrite);
        try
        {
            store.Add(certificate);
        }
        finally
        {
            store.Close();
        }
    }

    public static void UninstallCertificate(string thumbprint)
    {
        X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadWrite);
        try
        {
            store.RemoveRange(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
        }
        finally
        {
            store.Close();
        }
    }
}
