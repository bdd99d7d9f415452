using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Archive folder paths: the parts (archive, folder, subfolder…) joined by '/', each part with '\' and '/' escaped by '\'.
/// The first part names the archive.
/// </summary>
public static class FolderPath
{
	private const char Separator = '/';
	private const char Escape = '\\';

	/// <summary>
	/// One folder name as a path part.
	/// </summary>
	public static string EncodePart(string name)
	{
		if (name == null)
			return null;
		if (name.IndexOf(Escape) < 0 && name.IndexOf(Separator) < 0)
			return name;
		var sb = new StringBuilder(name.Length + 4);
		foreach (char c in name)
		{
			if (c == Escape || c == Separator)
				sb.Append(Escape);
			sb.Append(c);
		}
		return sb.ToString();
	}

	public static string EscapeName(string name)
	{
		return EncodePart(name);
	}

	/// <summary>
	/// The folder name of one path part.
	/// </summary>
	public static string DecodePart(string part)
	{
		if (part == null || part.IndexOf(Escape) < 0)
			return part;
		var sb = new StringBuilder(part.Length);
		for (int i = 0; i < part.Length; i++)
		{
			if (part[i] == Escape && i + 1 < part.Length)
				i++;
			sb.Append(part[i]);
		}
		return sb.ToString();
	}

	public static string GetName(string part)
	{
		return DecodePart(part);
	}

	/// <summary>
	/// The encoded parts of a path (split at the unescaped separators).
	/// </summary>
	public static string[] Split(string path)
	{
		var parts = new List<string>();
		if (string.IsNullOrEmpty(path))
			return parts.ToArray();
		int start = 0;
		for (int i = 0; i < path.Length; i++)
		{
			if (path[i] == Escape)
				i++;
			else if (path[i] == Separator)
			{
				parts.Add(path.Substring(start, i - start));
				start = i + 1;
			}
		}
		parts.Add(path.Substring(start));
		return parts.ToArray();
	}

	/// <summary>
	/// A path of encoded parts.
	/// </summary>
	public static string Build(params string[] encodedParts)
	{
		return string.Join(Separator.ToString(), encodedParts);
	}

	/// <summary>
	/// The folder names of a path, each trimmed; empty parts are left out.
	/// </summary>
	public static string[] ToPath(this string path)
	{
		return Split(path).Select(p => DecodePart(p).Trim()).Where(p => p.Length != 0).ToArray();
	}

	/// <summary>
	/// Fills buffer with the folder names of the path as they stand (not trimmed, not checked) and returns their number
	/// (at most the buffer's length).
	/// </summary>
	public static int ToPathFastUncheckedUntrimmed(string path, string[] buffer)
	{
		string[] parts = Split(path);
		int count = Math.Min(parts.Length, buffer.Length);
		for (int i = 0; i < count; i++)
			buffer[i] = DecodePart(parts[i]);
		return count;
	}

	/// <summary>
	/// The path of the folder names.
	/// </summary>
	public static string FromPath(IEnumerable<string> names)
	{
		return Build(names.Select(EncodePart).ToArray());
	}

	public static string FromPath(params string[] names)
	{
		return FromPath((IEnumerable<string>)names);
	}

	public static string Join(IEnumerable<string> names)
	{
		return FromPath(names);
	}

	public static bool PathesAreEqual(string[] path1, string[] path2)
	{
		if (path1 == null || path2 == null)
			return path1 == path2;
		if (path1.Length != path2.Length)
			return false;
		for (int i = 0; i < path1.Length; i++)
		{
			if (!string.Equals(path1[i], path2[i], StringComparison.OrdinalIgnoreCase))
				return false;
		}
		return true;
	}

	/// <summary>
	/// True where the folder is the given one or lies below it.
	/// </summary>
	public static bool StartsWith(string folder, string parentFolder)
	{
		string[] path = ToPath(folder);
		string[] parent = ToPath(parentFolder);
		return path.Length >= parent.Length && PathesAreEqual(path.Take(parent.Length).ToArray(), parent);
	}

	public static bool FoldersInSameArchive(string folder1, string folder2)
	{
		string[] path1 = ToPath(folder1);
		string[] path2 = ToPath(folder2);
		return path1.Length > 0 && path2.Length > 0 && string.Equals(path1[0], path2[0], StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// True where the folder is one of the included folders or below one (every folder where none is included),
	/// and neither an excluded folder nor below one; names compare ignoring case.
	/// </summary>
	public static bool IsFolderIncluded_IgnoreCase(string folder, IEnumerable<string> includeFolders, IEnumerable<string> excludeFolders)
	{
		var include = includeFolders?.Where(f => !string.IsNullOrEmpty(f)).ToArray() ?? new string[0];
		if (include.Length != 0 && !include.Any(f => StartsWith(folder, f)))
			return false;
		return excludeFolders == null || !excludeFolders.Where(f => !string.IsNullOrEmpty(f)).Any(f => StartsWith(folder, f));
	}
}
