/*
 * Holds one message's properties, each set once by the constructor, and converts them into a
 * MailboxMessageInfo for the mailbox library. ToMailboxMsgInfo picks a message ID from the stored
 * MessageId, then from the parsed header, then builds one from ItemId. It picks the date from the
 * received time, then the last-modified time, then the current UTC time. When a sent time is
 * known, it folds that time into the header hash and marks the hash with HeaderHashMapi.
 */
using System;

using RalviRio.Core;
using Rebex.Net;

/// <summary>
/// All the information available about a message.
/// </summary>
internal sealed class MessageRecord
{
	public MessageRecord(
		string itemId, string messageHeaderString, string messageId,
		string subject, bool isRead, bool isSent, bool isFlagged,
		DateTime? receivedDateTime, DateTime? lastModifiedDateTime, DateTime? sentDateTime)
	{
		this.ItemId = itemId;
		MessageHeaderString = messageHeaderString;
		MessageId = messageId;
		Subject = subject;
		IsRead = isRead;
		IsSent = isSent;
		IsFlagged = isFlagged;
		SentDateTime = sentDateTime;
		ReceivedDateTime = receivedDateTime;
		LastModifiedDateTime = lastModifiedDateTime;
	}

	public string MessageId { get; private set; }
	public string Subject { get; private set; }
	public string ItemId { get; private set; }
	public string MessageHeaderString { get; private set; }
	public bool IsRead { get; private set; }
	public bool IsFlagged { get; private set; }
	public bool IsSent { get; private set; }
	public DateTime? SentDateTime { get; private set; }
	public DateTime? ReceivedDateTime { get; private set; }
	public DateTime? LastModifiedDateTime { get; private set; }

	/// <summary>
	/// Builds a fresh MailboxMessageInfo on each call. HeaderHashMapi starts false and turns true
	/// only when a sent time is folded into the hash.
	/// </summary>
	public MailboxMessageInfo ToMailboxMsgInfo()
	{
		MailboxMessageInfo mbi = new MailboxMessageInfo()
		{
			Key = this.ItemId,
			IsRead = this.IsRead,
			IsSent = this.IsSent,
			IsFlaggedOrFollowUpRequired = this.IsFlagged,
			HeaderHashMapi = false
		};
		string messageId = null;
		// A MessageId that normalizes to null or empty is treated as absent, which leaves
		// messageId null so the header and ItemId fallbacks can still apply.
		string normalizedMessageId = TextNormalizer.Normalize(this.MessageId);
		if (normalizedMessageId != null)
		{
			normalizedMessageId = MessageIdNormalizer.NormalizeMessageID(normalizedMessageId);
			if (!string.IsNullOrEmpty(normalizedMessageId))
			{
				messageId = normalizedMessageId;
			}
		}
		if (this.MessageHeaderString != null)
		{
			MessageHeader header = MessageHeader.Parse(this.MessageHeaderString);
			if (messageId == null)
			{
				messageId = header.NormalizedMessageID;
			}
			mbi.NormalizedMessageID = header.NormalizedMessageID;
			mbi.NormalizedHeaderHash = header.NormalizedHeaderHash;
			mbi.DisplayName = header.FastDispSubject;
		}
		else
		{
			// Without a header there is no parsed subject or hash, so fixed placeholder values are
			// used instead.
			mbi.NormalizedMessageID = "";
			mbi.NormalizedHeaderHash = "0000000000000000000000000000000000000000"; // hash length: 40
			mbi.DisplayName = "(no subject)";
		}
		if (this.SentDateTime != null)
		{
			// Applies to either the parsed hash or the placeholder, so two messages that lack
			// headers still get different hashes when their sent times differ.
			mbi.NormalizedHeaderHash = ClientSubmitTimeHelper.Create(mbi.NormalizedHeaderHash, this.SentDateTime.Value);
			mbi.HeaderHashMapi = true;
		}
		if (this.ReceivedDateTime != null)
		{
			mbi.DateUtc = this.ReceivedDateTime.Value;
		}
		else if (this.LastModifiedDateTime != null)
		{
			mbi.DateUtc = this.LastModifiedDateTime.Value;
		}
		else
		{
			mbi.DateUtc = DateTime.UtcNow;
		}
		if (messageId == null)
		{
			// Last resort: builds a synthetic ID from ItemId so the result still carries a message
			// ID.
			messageId = MessageIdNormalizer.NormalizeMessageID(String.Format("{0}@m365-unknown.ralvirio.example", this.ItemId));
		}
		mbi.NormalizedMessageID = messageId;
		return mbi;
	}
}
