/*
 * What an archived message's flags say (MessageArchiveInfo.Flags, search results): sent by the user,
 * has attachments, header hash taken from MAPI properties. One enum for server and client (the server's Mime.Header
 * calls it MailMessageFlags).
 */
using System;

[Flags]
public enum MessageFlags
{
	None = 0,
	Outgoing = 1,
	HasAttachments = 2,
	HeaderHashMapi = 4,
	// read by the user (old stores' recovery records carry it; the archive sets no such bit itself)
	Read = 8,
}
