/*
 * Turns a MAPI failure into a user-facing message. It reports it as either a MapiClientException
 * or a ServerException whose message starts with "*MAPI ". AnalyzeMapiException reads an error
 * message and an HRESULT from either exception type, then maps that HRESULT through the private
 * MapiErrorCode enum. A handful of codes get a fixed resource string. Any other code gets a
 * generic wrapper around the message text. IsCancelled uses the same enum to decide whether a
 * failure means the operation was cancelled.
 */
using System;

using RalviRio.Common.Interfaces;
using RalviRio.Connectors.Mailboxes;

internal sealed class MapiExceptionAnalyzer
{
    /// <summary>
    /// Returns false and leaves both ref arguments untouched when the exception is not a recognized
    /// MAPI failure. On true, text always holds a resource message and critical is always set to
    /// false.
    /// </summary>
    public static bool AnalyzeMapiException(Exception ex, ref string text, ref bool critical)
    {
        bool known = false;
        string ozErrMessage = null;
        uint ozHResult = 0;

        if (ex is MapiClientException)
        {
            ozErrMessage = ((MapiClientException)ex).Message;
            // The int error code is reinterpreted as its unsigned bit pattern, so a negative
            // HRESULT such as -2147221231 becomes 0x80040111 and matches the LogonFailed case
            // below.
            ozHResult = (uint)((MapiClientException)ex).ErrorCode;

            known = true;
        }

        // Only tried when the exception was not already handled as a MapiClientException. The null
        // check keeps StartsWith from throwing.
        if (!known && ex is ServerException &&
            ((ServerException)ex).Message != null &&
            ((ServerException)ex).Message.StartsWith("*MAPI ", StringComparison.Ordinal))
        {
            // The prefix "*MAPI " is exactly 6 characters, so "*MAPI $1A2B" leaves "$1A2B" as the
            // message.
            ozErrMessage = ((ServerException)ex).Message.Substring(6);
            ozHResult = (uint)((ServerException)ex).ErrorCode;

            known = true;
        }

        if (!known)
            return false;

        switch (ozHResult)
        {
            // Both cancel codes share one message. UserAbort has value 1, the same as the enum's
            // False member, so an error code of 1 is also reported as cancelled.
            case (uint)MapiErrorCode.UserCancel:
            case (uint)MapiErrorCode.UserAbort:
                text = SR.MapiExCancelled;
                break;
            case (uint)MapiErrorCode.Timeout:
                text = SR.MapiExTimeout;
                break;
            case (uint)MapiErrorCode.LogonFailed:
            case (uint)MapiErrorCode.LogonFailure:
                text = SR.MapiExLogonFailed;
                break;
            // Three distinct codes all mean the target item could not be found and collapse to one
            // message.
            case (uint)MapiErrorCode.ObjectDeleted:
            case (uint)MapiErrorCode.InvalidEntryId:
            case (uint)MapiErrorCode.UnknownEntryId:
                text = SR.MapiExNotFound;
                break;
            case (uint)MapiErrorCode.FailOneProvider:
                text = SR.MapiExFailOneProvider;
                break;
            // error status with EDK
            case (uint)MapiErrorCode.Undocumented_ConnectionToServerUnavailable:
                text = SR.MapiExConnectionToServerUnavailable;
                break;
            // Unmapped codes fall back to the raw message text, which may be null. A null message
            // is passed to SR.MapiExGeneric as null.
            default:
                text = ozErrMessage;

                // EDK (unofficial) may report hex values as "$ABCDEF"
                if (text != null && text.Length > 1 && text[0] == '$')
                {
                    // Rewrites a "$" prefix as a C-style hex prefix, so "$1A2B" becomes "0x1A2B".
                    // A lone "$" fails the length check and is left unchanged.
                    text = "0x" + text.Substring(1);
                }

                // User message
                text = SR.MapiExGeneric(text);
                break;
        }
        critical = false;
        return true;
    }

    /// <summary>
    /// Narrower than AnalyzeMapiException in two ways. A ServerCancelledException always counts as
    /// cancelled. A ServerException carrying a "*MAPI " message is never inspected for cancel
    /// codes.
    /// </summary>
    public static bool IsCancelled(Exception ex)
    {
        if (ex is ServerCancelledException)
        {
            return true;
        }

        MapiClientException mapiex = ex as MapiClientException;
        if (mapiex == null)
        {
            return false;
        }

        // Uses the same unsigned conversion as AnalyzeMapiException, so the two methods agree on
        // which codes mean cancel.
        uint ozHResult = (uint)mapiex.ErrorCode;

        if (ozHResult == (uint)MapiErrorCode.UserAbort
            || ozHResult == (uint)MapiErrorCode.UserCancel)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Several names share a value, for example Fail, CallFailed and SyncError, or NotEnoughMemory
    /// and OutOfMemory. Because of this, converting a value back to a name picks one of them. Only
    /// distinct values may appear together as switch cases.
    /// </summary>
    private enum MapiErrorCode : uint
    {
        AccessDenied = 0x00000006,
        AccountDisabled = 0x80040124,
        AmbiguousRecip = 0x80040700,
        AmbiguousRecipient = 0x00000015,
        ApproxCount = 0x00040482,
        AttachmentNotFound = 0x0000000B,
        AttachmentOpenFailure = 0x0000000C,
        AttachmentWriteFailure = 0x0000000D,
        BadCharWidth = 0x80040103,
        BadColumn = 0x80040118,
        BadRecipType = 0x0000000F,
        BadValue = 0x80040301,
        Busy = 0x8004010B,
        CallFailed = 0x80004005,
        Cancel = 0x80040501,
        CancelMessage = 0x00040580,
        Collision = 0x80040604,
        Computed = 0x8004011A,
        CorruptData = 0x8004011B,
        CorruptStore = 0x80040600,
        DeclineCopy = 0x80040306,
        DiskError = 0x80040116,
        DiskFull = 0x00000004,
        EndOfSession = 0x80040200,
        ErrorsReturned = 0x00040380,
        ExtendedError = 0x80040119,
        Fail = 0x80004005,
        FailOneProvider = 0x8004011D,
        Failure = 0x00000002,
        False = 0x00000001,
        FolderCycle = 0x8004060B,
        HasFolders = 0x80040609,
        HasMessages = 0x8004060A,
        InsufficientMemory = 0x00000005,
        InterfaceNotSupported = 0x80004002,
        InvalidAccessTime = 0x80040123,
        InvalidBookmark = 0x80040405,
        InvalidEditFields = 0x00000018,
        InvalidEntryId = 0x80040107,
        InvalidMessage = 0x00000011,
        InvalidObject = 0x80040108,
        InvalidParameter = 0x80070057,
        InvalidRecips = 0x00000019,
        InvalidSession = 0x00000013,
        InvalidType = 0x80040302,
        InvalidWorkstationAccount = 0x80040122,
        LogonFailed = 0x80040111,
        LogonFailure = 0x00000003,
        MessageInUse = 0x00000016,
        MissingRequiredColumn = 0x80040202,
        NetworkError = 0x80040115,
        NetworkFailure = 0x00000017,
        NoAccess = 0x80070005,
        NoInterface = 0x80004002,
        NoMessages = 0x00000010,
        NonStandard = 0x80040606,
        NoRecipients = 0x80040607,
        NoService = 0x00040203,
        NoSupport = 0x80040102,
        NoSuppress = 0x80040602,
        NotEnoughDisk = 0x8004010D,
        NotEnoughMemory = 0x8007000E,
        NotEnoughResources = 0x8004010E,
        NotFound = 0x8004010F,
        NotInitialized = 0x80040605,
        NotInQueue = 0x80040601,
        NotMe = 0x80040502,
        NotSupported = 0x0000001A,
        ObjectChanged = 0x80040109,
        ObjectDeleted = 0x8004010A,
        OutOfMemory = 0x8007000E,
        PartialCompletion = 0x00040680,
        PasswordChangeRequired = 0x80040120,
        PasswordExpired = 0x80040121,
        PositionChanged = 0x00040481,
        SessionLimit = 0x80040112,
        StgAccessDenied = 0x80030005,
        StgCannotConsolidate = 0x00030206,
        StgCantSave = 0x80030103,
        StgConsolidationFailed = 0x00030205,
        StgConverted = 0x00030200,
        StgFileAlreadyExists = 0x80030050,
        StgFileNotFound = 0x80030002,
        StgInsufficientMemory = 0x80030008,
        StgInvalidFlag = 0x800300FF,
        StgInvalidFunction = 0x80030001,
        StgInvalidName = 0x800300FC,
        StgInvalidParameter = 0x80030057,
        StgInvalidPointer = 0x80030009,
        StgLockViolation = 0x80030021,
        StgMediumFull = 0x80030070,
        StgMultipleOpens = 0x00030204,
        StgNotCurrent = 0x80030101,
        StgPending = 0x8000000A,
        StgReverted = 0x80030102,
        StgTooManyOpenFiles = 0x80030004,
        StgWriteFault = 0x8003001D,
        StoreFull = 0x8004060C,
        StringTooLong = 0x80040105,
        Submitted = 0x80040608,
        Success = 0x00000000,
        SyncClientChangeNewer = 0x00040821,
        SyncConflict = 0x80040802,
        SyncError = 0x80004005,
        SyncIgnore = 0x80040801,
        SyncIncest = 0x80040804,
        SyncInvalidParameter = 0x80070057,
        SyncNoParent = 0x80040803,
        SyncObjectDeleted = 0x80040800,
        SyncProgress = 0x00040820,
        SyncUnknownFlags = 0x80040106,
        SyncUnsynchronized = 0x80040805,
        TableEmpty = 0x80040402,
        TableTooBig = 0x80040403,
        TextTooLarge = 0x00000012,
        Timeout = 0x80040401,
        TooBig = 0x80040305,
        TooComplex = 0x80040117,
        TooManyFiles = 0x00000009,
        TooManyRecipients = 0x0000000A,
        TooManySessions = 0x00000008,
        TypeNoSupport = 0x80040303,
        TypeNotSupported = 0x00000014,
        UnableToAbort = 0x80040114,
        UnableToComplete = 0x80040400,
        Unconfigured = 0x8004011C,
        UnexpectedId = 0x80040307,
        UnexpectedType = 0x80040304,
        UnknownCpid = 0x8004011E,
        UnknownEntryId = 0x80040201,
        UnknownFlags = 0x80040106,
        UnknownLcid = 0x8004011F,
        UnknownRecipient = 0x0000000E,
        UserAbort = 0x00000001,
        UserCancel = 0x80040113,
        Version = 0x80040110,
        Wait = 0x80040500,
        /// <summary>
        /// This code is mapped to its own message in AnalyzeMapiException, which keeps it out of
        /// the generic fallback.
        /// </summary>
        Undocumented_ConnectionToServerUnavailable = 0x8004DF0B,
    }
}
