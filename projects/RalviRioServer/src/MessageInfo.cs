using System;
using System.Collections.Generic;

/// <summary>
/// An archived message as the store lists it: where it is (file group and message ID), its folder, message ID,
/// header hash, dates and flags.
/// </summary>
internal sealed class MessageInfo
{
	public int Gid { get; set; }

	public long Mid { get; set; }

	public string Folder { get; set; }

	public string MessageID { get; set; }

	public string HeaderHash { get; set; }

	public DateTime Date { get; set; }

	public DateTime ArcDate { get; set; }

	public MessageFlags Flags { get; set; }

	/// <summary>
	/// Whether other is the same message in the same folder (another store's copy of it).
	/// </summary>
	public bool SameAs(MessageInfo other)
	{
		return other != null && Folder == other.Folder && MessageID == other.MessageID && HeaderHash == other.HeaderHash;
	}
}

/// <summary>
/// Archived messages as the store lists them; IsComplete tells whether the list holds all that matched.
/// </summary>
internal sealed class MessageInfoList : List<MessageInfo>
{
	public bool IsComplete { get; set; }
}
