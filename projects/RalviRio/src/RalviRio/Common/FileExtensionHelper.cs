using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The attachment types the search index covers (the global property system.archiving.indexAttachments: extensions
/// without dot, separated by spaces, as the server's FileGroup2 splits them).
/// </summary>
internal static class FileExtensionHelper
{
	private static readonly char[] Separators = { ' ', ',', ';', '\t', '\r', '\n' };

	/// <summary>
	/// The extensions of the text, lower case, without "*." or ".", each once.
	/// </summary>
	public static string[] NormalizeExtensions(string value)
	{
		if (string.IsNullOrEmpty(value))
			return new string[0];
		return value.Split(Separators, StringSplitOptions.RemoveEmptyEntries)
			.Select(e => e.TrimStart('*', '.').ToLowerInvariant())
			.Where(e => e.Length != 0)
			.Distinct()
			.ToArray();
	}

	/// <summary>
	/// The indexed types as the settings pages show them (PDF included when its own setting is on).
	/// </summary>
	public static string NormalizeExtensionsForUI(string value, bool indexPDFAttachments)
	{
		var list = new List<string>(NormalizeExtensions(value));
		if (indexPDFAttachments && !list.Contains("pdf"))
			list.Add("pdf");
		return string.Join(" ", list);
	}

	/// <summary>
	/// Whether rebuilding the indices would give other indices: the indexed types changed and the archive has indices.
	/// </summary>
	public static bool WouldIndicesChangeOnRebuild(string oldValue, string newValue, bool pdfIndexingChanged, SessionContext intf)
	{
		var oldSet = new HashSet<string>(NormalizeExtensions(oldValue));
		bool changed = pdfIndexingChanged || !oldSet.SetEquals(NormalizeExtensions(newValue));
		if (!changed)
			return false;
		IndexInfoList indices = intf.IndexList();
		return indices != null && indices.Count != 0;
	}
}
