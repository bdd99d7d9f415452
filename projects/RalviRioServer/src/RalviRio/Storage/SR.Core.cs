namespace RalviRio.Storage
{
	/// <summary>
	/// Messages of the storage line that the archive service names as RalviRio.Storage.SR (core part; each text is its
	/// key made readable). Other parts add theirs in their own part of this class.
	/// </summary>
	internal static partial class SR
	{
		public static string FileGroupNotFound(object gid) => string.Format("File group not found: {0}.", gid);
	}
}
