/*
 * Declares the contracts through which other code drives the main window and the message list:
 * opening or reporting messages by gid and mid, setting status text, refreshing folders, running
 * export profiles and sharing an InternetCache2.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRio.Core;
using static RalviRio.Common.Database.FastRpcClient;
using RalviRio.Common.Database;
using RalviRio.Common.Utility;

interface IMainWindow
{
	void OpenMessage(int gid, long mid);
	void SetStatusBarText(string text);
	void RunTemporaryExportProfile(ExportProfile profile);
	void RefreshFolders();
	InternetCache2 InternetCache { get; }
	IEnumerable<IExportWizard> EnumExportWizards();
	string CurrentSelectionIdentifier { get; }
}

interface IMessageListView
{
	void NotifyMessageDeleted(int gid, long mid);
	void ShowRetentionDetails(MessageArchiveInfo archiveInfo);
	void OpenFolderAndSelectMail(ArchivedMessage msg);
	InternetCache2 InternetCache { get; }
}
