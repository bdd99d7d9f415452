using System.Text.RegularExpressions;

/// <summary>
/// Checks of the server addresses typed into profiles: a host name or IPv4 address, or a bracketed IPv6 address,
/// with an optional ":port".
/// </summary>
internal static class HostValidation
{
	public static readonly Regex HostAndPort = new Regex(
		@"^(\[[0-9A-Fa-f:.]+\]|[A-Za-z0-9]([A-Za-z0-9\-]{0,61}[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9\-]{0,61}[A-Za-z0-9])?)*)(:[0-9]{1,5})?$",
		RegexOptions.CultureInvariant);
}
