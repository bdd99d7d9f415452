using System;

/// <summary>
/// A store database is at a version this server can't use and can't upgrade to the one it needs.
/// </summary>
internal sealed class DatabaseVersionException : Exception
{
	public DatabaseVersionException(string actualVersion, string requiredVersion)
		: base(string.Format("The database has version {0}; version {1} is required and no upgrade leads there.", actualVersion, requiredVersion))
	{
		ActualVersion = actualVersion;
		RequiredVersion = requiredVersion;
	}

	public string ActualVersion { get; }

	public string RequiredVersion { get; }
}
