using System;
using System.Collections.Generic;

/// <summary>
/// An archived message as the store lists it: where it is (file group and message ID), its folder, message ID,
/// header hash, dates, flags and the message it is a copy of.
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

	public long SameAs { get; set; }
}

/// <summary>
/// Archived messages as the store lists them; IsComplete tells whether the list holds all that matched.
/// </summary>
internal sealed class MessageInfoList : List<MessageInfo>
{
	public bool IsComplete { get; set; }
}
