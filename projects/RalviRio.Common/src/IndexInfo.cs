using System.Collections.Generic;

/// <summary>
/// A search index of an archive store (one for each top-level folder): which store and folder it covers, its
/// version and file, and whether it must or should be rebuilt.
/// </summary>
public sealed class IndexInfo
{
	public int FileGroupID { get; set; }

	public int SearchIndexID { get; set; }

	public string FolderFullName { get; set; }

	public int Version { get; set; }

	public string FileName { get; set; }

	public bool FileExists { get; set; }

	public long FileSize { get; set; }

	public bool RebuildRequired { get; set; }

	public bool RebuildRecommended { get; set; }
}

/// <summary>
/// The search indexes of the archive stores.
/// </summary>
public sealed class IndexInfoList : List<IndexInfo>
{
}
