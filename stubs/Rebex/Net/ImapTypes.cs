// Stands in for the IMAP value types of the Rebex mail library (Rebex.Net: ImapMessageFlags, ImapListFields,
// ImapFlagAction, ImapAuthentication, ImapState and the other IMAP enums), which the in-tree IMAP client uses
// but does not carry. Only the members the project uses.
using System;

namespace Rebex.Net
{
	[Flags]
	public enum ImapMessageFlags
	{
		None = 0,
		Answered = 1,
		Deleted = 2,
		Draft = 4,
		Flagged = 8,
		Recent = 16,
		Seen = 32,
		Keywords = 64,
		Replied = Answered,
		Read = Seen,
		Important = Flagged,
	}

	[Flags]
	public enum ImapListFields
	{
		None = 0,
		SequenceNumber = 0,
		Sequence = 0,
		UniqueId = 1,
		Length = 2,
		Flags = 4,
		ReceivedDate = 8,
		// header-derived data
		DateTime = 16,
		MailHeaders = 32,
		FullHeadersData = 64,
		Body = 128,
		MessageStructure = 256,
		FullMime = 512,
		DiGoogleMailLabels = 1024,
		UserInitiated = 2048,
		PreserveOnly = 4096,
		InternalDateFrom = 8192,
		// the sets callers ask for
		Fast = UniqueId | Length | Flags | ReceivedDate,
		Envelope = Fast | DateTime | MailHeaders,
		FullHeaders = Envelope | FullHeadersData,
		Header = FullHeaders,
		LocalHeader = FullHeadersData | UserInitiated,
		Preview = FullHeaders | PreserveOnly,
		FullMessage = UniqueId | FullMime | PreserveOnly,
		Message = FullMessage,
		// the names the client's IMAP mailbox uses for the same fields
		MessageUniqueId = UniqueId,
		RawHeaders = FullHeaders,
		M_RalviRio_GmailLabels = DiGoogleMailLabels,
	}

	public enum ImapFlagAction
	{
		Replace = 0,
		Add = 1,
		Remove = 2,
	}

	public enum ImapAuthentication
	{
		Auto = 0,
		ClearText = 1,
		Plain = 2,
		CramMD5 = 3,
		DigestMD5 = 4,
		Ntlm = 5,
		GssApi = 6,
		External = 7,
		OAuth20 = 8,
		XOAuth2 = OAuth20,
		DiKerioMasterAuth = 9,
		Login = 10,
		KerioExoConnect = DiKerioMasterAuth,
	}

	public enum ImapState
	{
		Disconnected = 0,
		Closed = Disconnected,
		Connecting = 1,
		Connected = 2,
		Ready = 3,
		Sending = 4,
		Reading = 5,
		Disposed = 6,
	}

	public enum ImapExceptionStatus
	{
		Success = 0,
		NameResolutionFailure = 1,
		ConnectFailure = 2,
		ReceiveFailure = 3,
		SendFailure = 4,
		ConnectionClosed = 5,
		ProtocolError = 6,
		Timeout = 7,
		OperationAborted = 8,
		Pending = 9,
		ProxyNameResolutionFailure = 10,
		UnclassifiableError = 11,
		ServerProtocolViolation = 12,
		SocketError = 13,
		AsyncError = 14,
		OperationFailure = 15,
		LoginRequired = 16,
		ServerError = 17,
		ParsingError = 18,
		ServerResponseNegative = 19,
		AuthenticationFailed = 20,
	}

	public enum ImapFolderListMode
	{
		Default = 0,
		All = 1,
		Subscribed = 2,
	}

	public enum ImapIdType
	{
		Unknown = 0,
		SequenceNumber = 1,
		UniqueID = 2,
	}

	public enum ImapMessageInfoComparerType
	{
		SequenceNumber = 0,
		OriginationDate = 1,
		ReceivedDate = 2,
		From = 3,
		To = 4,
		Subject = 5,
	}

	public enum SortingOrder
	{
		Ascending = 0,
		Descending = 1,
	}

	public enum ImapMessagePartKind
	{
		Unknown = 0,
		Text = 1,
		Attachment = 2,
		LinkedResource = 3,
	}

	public enum ImapNotification
	{
		Unknown = 0,
		Exists = 1,
		Recent = 2,
		Expunge = 3,
		Fetch = 4,
		Alert = 5,
		Bye = 6,
	}

	[Flags]
	public enum ImapOptions
	{
		None = 0,
		IgnoreUnparsableHeaders = 1,
		IgnoreUnparsableSignatures = 2,
		UsePeekForGetMessage = 4,
	}

	public enum ImapResponseCode
	{
		None = 0,
		Ok = 1,
		No = 2,
		Bad = 3,
		ContinuationRequest = 4,
		Unsolicited = 5,
		Unknown = 6,
		Server = None, // the IMAP listener's name for an untagged line
	}

	public enum ImapResponseKind
	{
		Command = 0,
		Continuation = 1,
		CommandOrContinuation = 2,
		Available = 3,
	}

	public enum ImapSearchParameterType
	{
		Leaf = 0,
		String = 1,
		And = 2,
		Or = 3,
		Not = 4,
		Composite_And = And,
		Composite_Or = Or,
		Composite_Not = Not,
	}

	public enum ImapServerType
	{
		Unknown = 0,
		Generic = 1,
		Exchange = 2,
		Gmail = 3,
		QQMail = 4,
		TobitDavid = 5,
		OutlookCom = 6,
		Kerio = 7,
		IceWarp = 8,
		MDaemon = 9,
		Axigen = 10,
	}

	public enum ImapTransferState
	{
		None = 0,
		Downloading = 1,
		Uploading = 2,
	}

	public enum IntervalBoundMode
	{
		Include = 0,
		Exclude = 1,
	}
}
