using System.Collections.Generic;
using RalviRio.Common.Types;

/// <summary>
/// An archive store (file group) as the master database lists it, with what is known of it while it is open:
/// its state, properties, error, whether it needs an upgrade, its message count and size.
/// </summary>
public sealed class FileGroup
{
	public int FileGroupID { get; set; }

	public string Name { get; set; }

	public FileGroupState RequestedState { get; set; }

	public FileGroupProperties Properties { get; set; }

	public string Error { get; set; }

	public FileGroupErrorKind ErrorKind { get; set; }

	public bool? NeedsUpgrade { get; set; }

	public long? StatCount { get; set; }

	public long? StatSize { get; set; }

	public string Identity { get; set; }

	/// <summary>
	/// Open: not disabled (requested closed) and no error recorded (a group requested open that failed is not open).
	/// </summary>
	public bool IsOpen
	{
		get { return RequestedState != FileGroupState.Disabled && Error == null; }
	}

	/// <summary>
	/// The archive store for display: its name, type and where it is (server and database, or directory).
	/// </summary>
	public string GetDisplayText()
	{
		if (Properties == null)
			return Name;
		string location = Properties.Type == FileGroupProperties.TypeSQLServer || Properties.Type == FileGroupProperties.TypePostgreSQL
			? Properties.ServerName + " / " + Properties.DatabaseName
			: Properties.DatabasePath;
		return Name + " (" + Properties.Type + ")" + (string.IsNullOrEmpty(location) ? string.Empty : ": " + location);
	}
}

/// <summary>
/// The archive stores of the master database.
/// </summary>
public sealed class FileGroupList : List<FileGroup>
{
	public FileGroup FindByID(int fileGroupID)
	{
		return Find(fg => fg.FileGroupID == fileGroupID);
	}
}
