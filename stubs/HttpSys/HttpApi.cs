// Stands in for the Windows HTTP Server API (httpapi.dll: HttpSetServiceConfiguration, HttpQueryServiceConfiguration,
// HttpDeleteServiceConfiguration for HttpServiceConfigSSLCertInfo), through which the server binds its TLS certificate
// to the web access and management API endpoints. Mono's HttpListener has no HTTP.sys: it takes the certificate for
// port P from P.cer and P.pvk in the httplistener folder of the user's Mono configuration, so setting a binding writes
// the certificate (found by its hash in the machine store) and its private key there and deleting it removes them; the
// bindings are listed from a table of this process, so ServerCertificateManager lists, replaces and deletes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

internal static class HttpApi
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct HttpServiceConfigSslKey
    {
        public IntPtr pIpPort;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct HttpServiceConfigSslParam
    {
        public uint SslHashLength;
        public IntPtr pSslHash;
        public Guid AppId;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pSslCertStoreName;
        public CertificateRevocationFlags DefaultCertCheckMode;
        public uint DefaultRevocationFreshnessTime;
        public uint DefaultRevocationUrlRetrievalTimeout;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDefaultSslCtlIdentifier;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDefaultSslCtlStoreName;
        public TlsServerFlags DefaultFlags;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct HttpServiceConfigSslSet
    {
        public HttpServiceConfigSslKey KeyDesc;
        public HttpServiceConfigSslParam ParamDesc;
    }

    private static readonly List<SslConfigEntry> Bindings = new List<SslConfigEntry>();

    public static SslConfigList GetHttpSslConfig()
    {
        SslConfigList result = new SslConfigList();
        lock (Bindings)
        {
            result.AddRange(Bindings);
        }
        return result;
    }

    public static void CreateSsl(SslConfigEntry entry)
    {
        if (entry == null)
        {
            throw new ArgumentNullException(nameof(entry));
        }

        lock (Bindings)
        {
            if (Bindings.Exists(b => b.EndPoint.Equals(entry.EndPoint)))
            {
                // HTTP.sys refuses a second binding for an end point (ERROR_ALREADY_EXISTS)
                throw new InvalidOperationException("An SSL binding for " + entry.EndPoint + " already exists.");
            }
            X509Certificate2 certificate = CertificateStore.GetEffectiveCertificateFromStore(BitConverter.ToString(entry.SslHash).Replace("-", ""));
            var key = new RSACryptoServiceProvider();
            key.ImportParameters(certificate.GetRSAPrivateKey().ExportParameters(true));
            byte[] blob = key.ExportCspBlob(true);
            Directory.CreateDirectory(ListenerFolder);
            File.WriteAllBytes(CertificateFile(entry.EndPoint, ".cer"), certificate.Export(X509ContentType.Cert));
            using (var pvk = new BinaryWriter(File.Create(CertificateFile(entry.EndPoint, ".pvk"))))
            {
                // PVK header: magic, reserved, key type, not encrypted, no salt, key length; then the PRIVATEKEYBLOB
                foreach (uint field in new uint[] { 0xb0b5f11e, 0, 1, 0, 0, (uint)blob.Length })
                {
                    pvk.Write(field);
                }
                pvk.Write(blob);
            }
            Bindings.Add(entry);
        }
    }

    private static readonly string ListenerFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");

    private static string CertificateFile(IPEndPoint endPoint, string extension)
    {
        return Path.Combine(ListenerFolder, endPoint.Port + extension);
    }

    public static void DeleteSsl(IPEndPoint endPoint)
    {
        lock (Bindings)
        {
            Bindings.RemoveAll(b => b.EndPoint.Equals(endPoint));
            File.Delete(CertificateFile(endPoint, ".cer"));
            File.Delete(CertificateFile(endPoint, ".pvk"));
        }
    }
}
