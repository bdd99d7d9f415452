// Stands in for the Windows HTTP Server API (httpapi.dll: HttpSetServiceConfiguration, HttpQueryServiceConfiguration,
// HttpDeleteServiceConfiguration for HttpServiceConfigSSLCertInfo), through which the server binds its TLS certificate
// to the web access and management API endpoints. Mono's HttpListener has no HTTP.sys: the SSL bindings are kept in a
// table of this process, so ServerCertificateManager lists, replaces and deletes them as it would on Windows.
using System;
using System.Collections.Generic;
using System.Net;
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
            Bindings.Add(entry);
        }
    }

    public static void DeleteSsl(IPEndPoint endPoint)
    {
        lock (Bindings)
        {
            Bindings.RemoveAll(b => b.EndPoint.Equals(endPoint));
        }
    }
}
