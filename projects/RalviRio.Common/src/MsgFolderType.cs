/// <summary>
/// Folder kinds numbered 0 to 16 without gaps. msfNone is zero, so a default value is msfNone.
/// </summary>
internal enum MsgFolderType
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
    msfRSSFeeds = 16
}
