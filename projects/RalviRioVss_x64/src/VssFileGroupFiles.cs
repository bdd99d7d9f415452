/*
 * One file set within a component: a path and file spec, a recursion flag, an alternate path and a
 * backup type.
 */
namespace RalviRio.Vss
{
	public class VssFileGroupFiles
	{
		public string Path { get; set; }

		public string FileSpec { get; set; }

		public bool Recursive { get; set; }

		public string AlternatePath { get; set; }

		public VssFileSpecBackupType BackupType { get; set; }
	}
}
