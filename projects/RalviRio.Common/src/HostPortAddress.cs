using System;
using System.Globalization;

/// <summary>
/// A host with its port, as the user writes it: "name", "name:port", "[ipv6]:port", an IPv6 address, or a URL.
/// The server's files call it ServerAddress (with AddressFormat), the client's HostPortAddress (with AddressParseMode).
/// </summary>
public sealed class HostPortAddress
{
    public enum AddressFormat
    {
        /// <summary>
        /// A bare IPv6 address is the host (no port may follow it without brackets).
        /// </summary>
        Legacy,
    }

    public enum AddressParseMode
    {
        /// <summary>
        /// A bare IPv6 address is the host (no port may follow it without brackets).
        /// </summary>
        Legacy,
    }

    public HostPortAddress(string host, int port)
    {
        Host = host;
        Port = port;
    }

    public string Host { get; }

    public int Port { get; }

    public static HostPortAddress Parse(string address, int defaultPort, AddressFormat format)
    {
        return Parse(address, defaultPort, AddressParseMode.Legacy);
    }

    public static HostPortAddress Parse(string address, int defaultPort, AddressParseMode mode)
    {
        if (address == null)
        {
            throw new ArgumentNullException(nameof(address));
        }

        address = address.Trim();
        if (address.Contains("://") && Uri.TryCreate(address, UriKind.Absolute, out Uri uri))
        {
            return new HostPortAddress(uri.Host, uri.IsDefaultPort && defaultPort != 0 ? defaultPort : uri.Port);
        }

        if (address.StartsWith("[", StringComparison.Ordinal))
        {
            int close = address.IndexOf(']');
            if (close < 0)
            {
                throw new FormatException("Invalid address: " + address);
            }

            string host = address.Substring(1, close - 1);
            string rest = address.Substring(close + 1);
            if (rest.Length == 0)
            {
                return new HostPortAddress(host, defaultPort);
            }

            if (rest[0] != ':')
            {
                throw new FormatException("Invalid address: " + address);
            }

            return new HostPortAddress(host, ParsePort(rest.Substring(1), address));
        }

        int colon = address.IndexOf(':');
        if (colon < 0 || address.IndexOf(':', colon + 1) >= 0)
        {
            // no port, or a bare IPv6 address
            return new HostPortAddress(address, defaultPort);
        }

        return new HostPortAddress(address.Substring(0, colon), ParsePort(address.Substring(colon + 1), address));
    }

    private static int ParsePort(string text, string address)
    {
        if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int port) || port < 1 || port > 65535)
        {
            throw new FormatException("Invalid port in address: " + address);
        }

        return port;
    }

    public override string ToString()
    {
        string host = Host.Contains(":") ? "[" + Host + "]" : Host;
        return host + ":" + Port.ToString(CultureInfo.InvariantCulture);
    }
}
