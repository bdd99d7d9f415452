using System;
using System.Text;

namespace RalviRio.Client
{
	/// <summary>
	/// The question asked before an archive is renamed although the server warned about it: one line for each warning
	/// (the target archive exists, a retention policy or a folder permission names the source or the target), then
	/// whether to go on.
	/// </summary>
	internal static class RenameWarningFormatter
	{
		public static string GenerateText(ArchiveRenameWarning warnings, string fromFolder, string toFolder)
		{
			var text = new StringBuilder();
			if ((warnings & ArchiveRenameWarning.TargetArchiveExists) != 0)
			{
				text.AppendLine(StringResources.RenameWarningTargetArchiveExists(toFolder));
			}
			if ((warnings & ArchiveRenameWarning.SourceArchiveUsedInRetentionPolicy) != 0)
			{
				text.AppendLine(StringResources.RenameWarningSourceArchiveUsedInRetentionPolicy(fromFolder));
			}
			if ((warnings & ArchiveRenameWarning.TargetArchiveUsedInRetentionPolicy) != 0)
			{
				text.AppendLine(StringResources.RenameWarningTargetArchiveUsedInRetentionPolicy(toFolder));
			}
			if ((warnings & ArchiveRenameWarning.SourceArchiveUsedInFolderPermission) != 0)
			{
				text.AppendLine(StringResources.RenameWarningSourceArchiveUsedInFolderPermission(fromFolder));
			}
			if ((warnings & ArchiveRenameWarning.TargetArchiveUsedInFolderPermission) != 0)
			{
				text.AppendLine(StringResources.RenameWarningTargetArchiveUsedInFolderPermission(toFolder));
			}
			text.AppendLine();
			text.Append(StringResources.RenameWarningContinue);
			return text.ToString();
		}
	}
}
