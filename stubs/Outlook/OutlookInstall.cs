// Stand-in for Microsoft Outlook on this machine (its installation, profiles and MAPI message store), which the server's
// Outlook connectors (projects/RalviRioServer/src/FileSystemConnector.cs: OutlookImportProfile, OutlookExportWorker, the suggestions) reach
// through MAPI. Outlook is a Windows host program that is not here: this stand-in answers as a machine without Outlook.
using System;
using System.Collections.Generic;

internal static class OutlookInstall
{
	private const string NotInstalled = "Microsoft Outlook is not installed on this computer.";

	/// <summary>
	/// The installed Outlook's version; 0.0 when there is none.
	/// </summary>
	public static Version GetOutlookVersion()
	{
		return new Version(0, 0);
	}

	public static List<string> GetOutlookProfiles(out string installationPath)
	{
		installationPath = null;
		return new List<string>();
	}

	public static void RequireOutlook2000OrHigher()
	{
		throw new NotSupportedException(NotInstalled);
	}

	public static void RequireOutlookXPOrHigher()
	{
		throw new NotSupportedException(NotInstalled);
	}
}

/// <summary>
/// An Outlook profile's or PST file's message store (MAPI); without Outlook none can be opened.
/// </summary>
internal sealed class OutlookMailbox : IMailbox
{
	public OutlookMailbox(string profile, string password)
	{
		OutlookInstall.RequireOutlook2000OrHigher();
	}

	public AccessMode SupportMask => AccessMode.None;
	public bool IsReady => false;
	public bool IsReadOnlyFolder => true;
	public FolderTree GetFolders() => throw new NotSupportedException();
	public object CreateFolder(object parentKey, string name) => throw new NotSupportedException();
	public void SelectFolder(object key) => throw new NotSupportedException();
	public void CreateMessage(System.IO.Stream stream, DateTime? internalDate) => throw new NotSupportedException();
	public int EnumMessages(IMessageCallback callback) => throw new NotSupportedException();
	public MessageEntry NextMessage() => throw new NotSupportedException();
	public void GetMessage(object key, System.IO.Stream stream) => throw new NotSupportedException();
	public void DeleteMessage(object key) => throw new NotSupportedException();
	public void Purge() => throw new NotSupportedException();
	public void SetMessageStoreHint(object key, string storeHint) => throw new NotSupportedException();
	public void CancelAsync() { }
	public void Dispose() { }
}
