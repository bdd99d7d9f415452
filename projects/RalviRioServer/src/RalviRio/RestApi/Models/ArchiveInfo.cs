/*
 * Data holder pairing an archive's name with a flag for whether it contains folders.
 */
namespace RalviRio.RestApi.Models
{
	internal sealed class ArchiveInfo
	{
		public string Name
		{
			get;
			set;
		}

		public bool ContainsFolders
		{
			get;
			set;
		}
	}
}
