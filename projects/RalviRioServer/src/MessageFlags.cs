/*
 * What an archived message's flags say (MessageArchiveInfo.Flags, search results): sent by the user,
 * has attachments, header hash taken from MAPI properties. The client's enum of that name has the
 * same values.
 */
using System;

[Flags]
public enum MessageFlags
{
	None = 0,
	Outgoing = 1,
	HasAttachments = 2,
	HeaderHashMapi = 4,
}
