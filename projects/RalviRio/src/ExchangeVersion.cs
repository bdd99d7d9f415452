/*
 * Wraps a System.Version and reports which server release it matches by comparing Major, Minor
 * and, for the service-pack checks, Build against fixed values. Several predicates can be true at
 * once: a version that matches a specific pack build also passes the release check and the
 * with-service-pack check.
 */
using System;
using System.Diagnostics.CodeAnalysis;

internal sealed class ExchangeVersion
{
    // Fields

    private Version version;

    // Constructors

    public ExchangeVersion(Version version)
    {
        // The version is stored as given; if it is null, ToString and every predicate throw
        // NullReferenceException.
        this.version = version;
    }

    // Methods

    public override string ToString()
    {
        return version.ToString();
    }

    public bool IsExchange2000 { get { return (version.Major == 6 && version.Minor == 0); } }

    public bool IsExchange2003 { get { return (version.Major == 6 && version.Minor == 5); } }

    [SuppressMessage("Microsoft.Design", "CA1022")]
    public bool IsExchange2003WithoutServicePack
    {
        get { return (version.Major == 6 && version.Minor == 5 && version.Build == 6944); }
    }

    [SuppressMessage("Microsoft.Design", "CA1022")]
    public bool IsExchange2003WithServicePack
    {
        // Any build above the base build counts, so the SP1 and SP2 builds checked below also pass
        // this test.
        get { return (version.Major == 6 && version.Minor == 5 && version.Build > 6944); }
    }

    public bool IsExchange2003SP1 { get { return (version.Major == 6 && version.Minor == 5 && version.Build == 7226); } }
    public bool IsExchange2003SP2 { get { return (version.Major == 6 && version.Minor == 5 && version.Build == 7638); } }

    public bool IsExchange2007 { get { return (version.Major == 8 && version.Minor == 0); } }

    [SuppressMessage("Microsoft.Design", "CA1022")]
    public bool IsExchange2007WithoutServicePack
    { get { return (version.Major == 8 && version.Minor == 0 && version.Build == 685); } }
}
