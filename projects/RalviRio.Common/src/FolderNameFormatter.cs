using System;
using System.Linq;

/// <summary>
/// Archive folder paths as the user sees them. In the Home edition every folder lies in the one archive "default",
/// which the display leaves out.
/// </summary>
public static class FolderNameFormatter
{
	private const string HomeArchiveName = "default";

	/// <summary>
	/// The folder's names joined by '/', without the leading archive "default" unless withArchiveName.
	/// </summary>
	public static string ToDisplayFolder(string folder, bool withArchiveName)
	{
		if (folder == null)
			return null;
		string[] names = FolderPath.ToPath(folder);
		if (!withArchiveName && names.Length > 0 && string.Equals(names[0], HomeArchiveName, StringComparison.OrdinalIgnoreCase))
			names = names.Skip(1).ToArray();
		return string.Join("/", names);
	}
}
