using System;

/// <summary>
/// MAPI's folder types (PR_FOLDER_TYPE: FOLDER_ROOT, FOLDER_GENERIC, FOLDER_SEARCH) as the MAPI helper reports them
/// in MapiFolder.FolderType.
/// </summary>
internal static class MapiFolderType
{
    public const int MapiRootFolder = 0;
    public const int MapiUserDefinedFolder = 1;
    public const int MapiSearchFolder = 2;
}

/// <summary>
/// MAPI's message store flags (PR_STORE_SUPPORT_MASK) as MapiMsgStore.SupportMask carries them.
/// </summary>
internal static class MapiMsgStoreSupportMask
{
    public const int PublicFolders = 0x00004000;
}

/// <summary>
/// MAPI's message flags (PR_MESSAGE_FLAGS: MSGFLAG_*).
/// </summary>
[Flags]
internal enum MapiMessageFlag
{
    mmfRead = 0x1,
    mmfUnmodified = 0x2,
    mmfSubmit = 0x4,
    mmfUnsent = 0x8,
    mmfHasAttach = 0x10,
    mmfFromMe = 0x20,
}

/// <summary>
/// The normalized hash of a message's transport headers (as MessageHeader computes it for every mailbox).
/// </summary>
internal static class HeaderHashCalculator
{
    public static string Calculate(string headers)
    {
        return MessageHeader.Parse(headers).NormalizedHeaderHash;
    }
}
