using RalviRio.Common.Types;

namespace RalviRio.Client
{
	/// <summary>
	/// Display texts of a file group's (archive store's) state.
	/// </summary>
	internal static class DisplayTextFormatter
	{
		public static string Format(FileGroupState state)
		{
			switch (state)
			{
				case FileGroupState.Disabled:
					return StringResources.FileGroupStateDisabled;
				case FileGroupState.WriteProtected:
					return StringResources.FileGroupStateWriteProtected;
				case FileGroupState.Current:
					return StringResources.FileGroupStateCurrent;
				default:
					return StringResources.FileGroupStateNormal;
			}
		}
	}

	/// <summary>
	/// Display texts of folder access rights: full access, or the rights read, write and delete it grants; null for none.
	/// </summary>
	internal static class FolderAccessFormatter
	{
		public static string Format(FolderAccess access)
		{
			if (access == FolderAccess.None)
			{
				return null;
			}
			if ((access & FolderAccess.Full) == FolderAccess.Full)
			{
				return StringResources.FolderAccessFull;
			}
			var parts = new System.Collections.Generic.List<string>();
			if ((access & FolderAccess.Read) != 0)
			{
				parts.Add(StringResources.FolderAccessRead);
			}
			if ((access & FolderAccess.Write) != 0)
			{
				parts.Add(StringResources.FolderAccessWrite);
			}
			if ((access & FolderAccess.Delete) != 0)
			{
				parts.Add(StringResources.FolderAccessDelete);
			}
			return string.Join(", ", parts);
		}
	}
}
