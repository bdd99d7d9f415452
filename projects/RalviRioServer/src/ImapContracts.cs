/*
 * Describes IMAP-side access to mail. A login client yields a connection, the connection yields
 * folders by name, and a folder exposes its messages by int index as sizes, dates, raw streams or
 * MIME entity trees. The client, the connection, the folder and each MIME entity are all
 * IDisposable.
 */
using System;
using System.IO;
using System.Net;
using Rebex.Mime.Headers;
using Rebex.Net;

internal enum ImapFetchItem
{
	UniqueId = 0,
	Size = 1,
	InternalDate = 2,
	Flags = 3,
	Envelope = 4,
	Structure = 5,
	StructureSimple = 6,
	Body = 7,
}

internal enum MessageSection
{
	Default = 0,
	EntityHeader = 1,
	MessageText = 2,
	MessageHeader = 3,
}

internal interface IImapLoginClient : IDisposable
{
	IImapConnection Login(string userName, string password, IPEndPoint remoteEndPoint);
}

internal interface IImapConnection : IDisposable
{
	string[] GetFolders();

	IImapFolder GetFolder(string name);

	bool ImapConnectionLogEnabled { get; }
}

[Flags]
internal enum MessageParts
{
	None = 0,
	Headers = 1,
	RawBody = 2,
	/// <summary>
	/// Full is 3, the OR of Headers (1) and RawBody (2), so (Full &amp; Headers) and (Full &amp;
	/// RawBody) are both non-zero.
	/// </summary>
	Full = 3,
}

internal enum MimeEntityScope
{
	Tree = 0,
	RootHeaders = 1,
}

internal interface IImapFolder : IDisposable
{
	int GetMessageCount();

	int GetUniqueIdValidity();

	int GetNextUniqueId();

	int[] GetUniqueIdList();

	long GetMessageEstimatedSize(int index);

	long GetMessageSize(int index);

	DateTime GetMessageInternalDate(int index);

	/// <summary>
	/// The MessageParts value chooses which parts of the message the stream carries.
	/// </summary>
	Stream GetMessageStream(int index, MessageParts content);

	IMimeEntity GetMessageMimeEntity(int index, MimeEntityScope content);

	int[] Search(ImapSearchParameter searchParameter);
}

internal interface IMimeEntity : IDisposable
{
	ContentType GetContentType();

	DateTime? GetDate();

	string GetHeader(string name);

	MailAddressCollection GetAddressHeader(string name);

	string GetContentTransferEncoding();

	long GetRawLength();

	/// <summary>
	/// GetChildren and GetInnerMessage make an entity a tree, so nested multipart content is
	/// reached by walking the tree recursively.
	/// </summary>
	IMimeEntity[] GetChildren();

	IMimeEntity GetInnerMessage();

	int GetRawLineCount();

	Stream GetStream(MessageParts content);
}
