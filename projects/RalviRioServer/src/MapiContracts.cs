/*
 * Declares a MAPI session that moves through message stores and folders, creates and deletes
 * messages, and converts between EML and MSG files. It also declares special-folder kinds and two
 * flag constants. The parameterless GetSubfolders, EnumMessages and NextMessages calls can only
 * act on state the session holds, and SelectMsgStore and SelectFolder set that state by EntryID.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal static class MapiConstants
{
	/// <summary>
	/// 16384 is 0x4000, a single bit, like 1 below, so each constant can be tested with &amp;
	/// against a flags value.
	/// </summary>
	public const int STORE_PUBLIC_FOLDERS = 16384;
	public const int MSGFLAG_READ = 1;
}

internal enum SpecialFolderKind
{
	msfNone = 0,
	msfInbox = 1,
	msfWastebasket = 2,
	msfOutbox = 3,
	msfSentMail = 4,
	msfDrafts = 5,
	msfAppointment = 6,
	msfContact = 7,
	msfJournal = 8,
	msfNote = 9,
	msfTask = 10,
	msfConflicts = 11,
	msfSyncIssues = 12,
	msfLocalFailures = 13,
	msfServerFailures = 14,
	msfJunkEmail = 15,
	msfRSSFeeds = 16,
}

internal interface IMapiSession
{
	void ConvertEmlToMsg(string FileNameEML, string FileNameMSG, int Flags);

	void ConvertMsgToEml(string FileNameMSG, string FileNameEML, int Flags);

	string CreateFolder(string DisplayName, bool Select);

	/// <summary>
	/// Returns the new message's EntryID string, the same kind of id that DeleteMessage and
	/// GetTransportMessageHeaders take.
	/// </summary>
	string CreateMessage(Stream MimeStream, DateTime DateTimeFields, int Flags);

	void DeleteMessage(string EntryID);

	int EnumMessages();

	List<string> GetMsgStoreErrors();

	List<MsgStoreEntry> GetMsgStores();

	List<FolderEntry> GetSubfolders();

	string GetTransportMessageHeaders(string EntryID);

	void Initialize();

	void Logon(string ProfileOrPSTFileName, string PSTPassword, bool Interactive);

	List<MessageEntry> NextMessages(int Count);

	/// <summary>
	/// Besides the stream, the out flag reports whether the content is plain text.
	/// </summary>
	Stream GetMessageMimeStream(string EntryID, int Flags, out bool IsPlainText);

	void SelectFolder(string EntryID);

	void SelectMsgStore(string EntryID);

	void Uninitialize();
}
