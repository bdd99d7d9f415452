/*
 * Holds one HTTP.sys SSL certificate binding, built either from managed values (end point, hex
 * thumbprint, app id) or by reading the native key and parameter structures through their
 * pointers.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

/// <summary>
/// One TLS certificate binding of an HTTP end point: the certificate (by hash and store), the application that
/// owns the binding, and the client-certificate settings HTTP.sys applies to it.
/// </summary>
internal sealed class SslConfigEntry
{
    /// <summary>
    /// certificateHash is read as hex, two characters per byte, so "0A1B" gives {0x0A, 0x1B}. An
    /// odd trailing character is dropped by the integer division, and non-hex text makes byte.Parse
    /// throw FormatException. The certificate store defaults to "MY".
    /// </summary>
    public SslConfigEntry(IPEndPoint endPoint, string certificateHash, Guid appId)
    {
        if (endPoint == null)
        {
            throw new ArgumentNullException(nameof(endPoint));
        }
        if (certificateHash == null)
        {
            throw new ArgumentNullException(nameof(certificateHash));
        }

        EndPoint = endPoint;
        AppId = appId;
        SslHash = new byte[certificateHash.Length / 2];
        for (int i = 0; i < SslHash.Length; i++)
        {
            SslHash[i] = byte.Parse(certificateHash.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
        SslCertStoreName = "MY";
    }

    public SslConfigEntry(HttpApi.HttpServiceConfigSslKey key, HttpApi.HttpServiceConfigSslParam param)
    {
        // the key holds a SOCKADDR: its family decides its size
        AddressFamily family = (AddressFamily)Marshal.ReadInt16(key.pIpPort);
        // 28 bytes is the size of an IPv6 socket address and 16 bytes the size of an IPv4 one.
        SocketAddress address = new SocketAddress(family, family == AddressFamily.InterNetworkV6 ? 28 : 16);
        for (int i = 0; i < address.Size; i++)
        {
            address[i] = Marshal.ReadByte(key.pIpPort, i);
        }
        // IPEndPoint.Create needs an instance of the matching family; the Any/0 template only
        // supplies that family, and the address and port come from the copied bytes.
        EndPoint = (IPEndPoint)new IPEndPoint(family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0).Create(address);

        AppId = param.AppId;
        DefaultCertCheckMode = param.DefaultCertCheckMode;
        DefaultFlags = param.DefaultFlags;
        // The native freshness time is in seconds and the retrieval timeout in milliseconds, hence
        // the two different conversions.
        DefaultRevocationFreshnessTime = TimeSpan.FromSeconds(param.DefaultRevocationFreshnessTime);
        DefaultRevocationUrlRetrievalTimeout = TimeSpan.FromMilliseconds(param.DefaultRevocationUrlRetrievalTimeout);
        DefaultSslCtlIdentifier = param.pDefaultSslCtlIdentifier;
        DefaultSslCtlStoreName = param.pDefaultSslCtlStoreName;
        SslCertStoreName = param.pSslCertStoreName;
        // When the native hash pointer is zero, SslHash stays null.
        if (param.pSslHash != IntPtr.Zero)
        {
            SslHash = new byte[param.SslHashLength];
            Marshal.Copy(param.pSslHash, SslHash, 0, SslHash.Length);
        }
    }

    public IPEndPoint EndPoint { get; }

    public Guid AppId { get; set; }

    public byte[] SslHash { get; set; }

    public string SslCertStoreName { get; set; }

    public CertificateRevocationFlags DefaultCertCheckMode { get; set; }

    public TlsServerFlags DefaultFlags { get; set; }

    public TimeSpan DefaultRevocationFreshnessTime { get; set; }

    public TimeSpan DefaultRevocationUrlRetrievalTimeout { get; set; }

    public string DefaultSslCtlIdentifier { get; set; }

    public string DefaultSslCtlStoreName { get; set; }
}
