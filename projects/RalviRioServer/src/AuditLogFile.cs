/*
 * One set of files of the store that a backup must take (ServiceHost.StoreGetFileListUnchecked, the
 * VSS writer): a name for the set, the folder, the file name pattern in it and whether subfolders
 * count too. The audit log's files and the store's databases are listed this way.
 */
internal sealed class AuditLogFile
{
	public string LogicalPath { get; set; }

	public string PhysicalPath { get; set; }

	public string PhysicalNamePattern { get; set; }

	public bool Recursive { get; set; }
}
