using System;
using System.IO;
using RalviRio.Common;

/// <summary>
/// Where a file group keeps its search indexes and message content when no separate paths are set:
/// in the folders "Index" and "Content" beside its database.
/// </summary>
public static class FileGroupPaths
{
	public static string IndexPathFromBasePath(string type, string basePath)
	{
		return basePath == null ? null : Path.Combine(basePath, "Index");
	}

	public static string ContentPathFromBasePath(string type, string basePath)
	{
		return basePath == null ? null : Path.Combine(basePath, "Content");
	}

	/// <summary>
	/// Whether the path is the one the file group would take by default (IndexPathFromBasePath).
	/// </summary>
	public static bool IsCanonicalIndexPath(string type, string path, string basePath)
	{
		return PathsAreEqual(path, IndexPathFromBasePath(type, basePath));
	}

	public static bool IsCanonicalContentPath(string type, string path, string basePath)
	{
		return PathsAreEqual(path, ContentPathFromBasePath(type, basePath));
	}

	/// <summary>
	/// The display name of a file group type.
	/// </summary>
	public static string Format(string type)
	{
		switch (type)
		{
			case "FileSystemInternal":
				return SR.FileGroupTypeFileSystemInternal;
			case "PostgreSQL":
				return SR.FileGroupTypePostgreSQL;
			case "SQLServer":
				return SR.FileGroupTypeSQLServer;
			default:
				return type;
		}
	}

	private static bool PathsAreEqual(string a, string b)
	{
		if (a == null || b == null)
		{
			return a == b;
		}
		return string.Equals(Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
			Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
	}
}
