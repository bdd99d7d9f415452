/*
 * Wraps a System.Version and classifies it by comparing its major, minor and build numbers with
 * fixed values. ToString returns the wrapped version's text.
 */
using System;
using System.Diagnostics.CodeAnalysis;

internal sealed class ExchangeServerVersion
{
	private Version version;

	public ExchangeServerVersion(Version version)
	{
		// A null version makes ToString and every property throw NullReferenceException.
		this.version = version;
	}

	public override String ToString()
	{
		return version.ToString();
	}

	public bool IsExchange2000
	{
		get {
			return (version.Major == 6 && version.Minor == 0);
		}
	}

	public bool IsExchange2003
	{
		get {
			return (version.Major == 6 && version.Minor == 5);
		}
	}

	public bool IsExchange2003WithoutServicePack
	{
		get {
			return (version.Major == 6 && version.Minor == 5 && version.Build == 6944);
		}
	}

	/// <summary>
	/// Any build above 6944 with major 6 and minor 5 matches, so a version that matches
	/// IsExchange2003SP1 or IsExchange2003SP2 also matches this property.
	/// </summary>
	public bool IsExchange2003WithServicePack
	{
		get {
			return (version.Major == 6 && version.Minor == 5 && version.Build > 6944);
		}
	}

	public bool IsExchange2003SP1
	{
		get {
			return (version.Major == 6 && version.Minor == 5 && version.Build == 7226);
		}
	}

	public bool IsExchange2003SP2
	{
		get {
			return (version.Major == 6 && version.Minor == 5 && version.Build == 7638);
		}
	}

	public bool IsExchange2007
	{
		get {
			return (version.Major == 8 && version.Minor == 0);
		}
	}

	public bool IsExchange2007WithoutServicePack
	{
		get {
			return (version.Major == 8 && version.Minor == 0 && version.Build == 685);
		}
	}
}
