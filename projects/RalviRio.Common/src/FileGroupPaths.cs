using System.IO;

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
}
