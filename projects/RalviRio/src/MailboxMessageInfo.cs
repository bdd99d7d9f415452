/*
 * Holds the fields describing one mailbox message, set by callers through plain properties.
 * ToString renders them as one fixed-width text line for listing.
 */
using System;

public sealed class MailboxMessageInfo
{
	public object Key
	{
		get;
		set;
	}

	public string NormalizedMessageID
	{
		get;
		set;
	}

	public string NormalizedHeaderHash
	{
		get;
		set;
	}

	public bool IsFlaggedOrFollowUpRequired
	{
		get;
		set;
	}

	public DateTime DateUtc
	{
		get;
		set;
	}

	public bool HeaderHashMapi
	{
		get;
		set;
	}

	public string DisplayName
	{
		get;
		set;
	}

	public bool IsRead
	{
		get;
		set;
	}

	public bool IsSent
	{
		get;
		set;
	}

	public string OverrideFolder
	{
		get;
		set;
	}

	public DateTime? ArcDateUtc
	{
		get;
		set;
	}

	public bool DeliveryInfoAvailable
	{
		get;
		set;
	}

	public string[] DeliverySenderEmailAddresses
	{
		get;
		set;
	}

	public string[] DeliveryRecipientEmailAddresses
	{
		get;
		set;
	}

	public string[] DeliveryRecipientPop3UserNames
	{
		get;
		set;
	}

	public string StoreHint
	{
		get;
		set;
	}

	public override string ToString()
	{
		var sb = new System.Text.StringBuilder();

		// Times are shown in local time with an invariant-culture pattern, so the text does not
		// change with the current culture.
		sb.Append(this.DateUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
		sb.Append("  ");

		// The extra timestamp column appears only when HeaderHashMapi is set, and then it is
		// derived from NormalizedHeaderHash.
		if (this.HeaderHashMapi)
		{
			var dt = ClientSubmitTimeHelper.GetClientSubmitTime(this.NormalizedHeaderHash);
			sb.Append(dt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
			sb.Append("  ");
		}

		// Each flag takes five characters whether set or not, so the columns line up from row to
		// row.
		sb.Append(this.IsSent ? "Sent " : "     ");
		sb.Append(this.IsRead ? "Read " : "     ");
		sb.Append(this.IsFlaggedOrFollowUpRequired ? "Flag " : "     ");
		sb.Append(" ");
		// A null name counts as empty, and the result is always exactly 40 characters: a
		// 55-character name keeps its first 40, while "Bob" gets 37 spaces added.
		var displayName = this.DisplayName ?? "";
		if (displayName.Length > 40)
		{
			displayName = displayName.Substring(0, 40);
		}
		else
		{
			displayName = displayName.PadRight(40, ' ');
		}
		sb.Append(displayName);
		sb.Append("  ");
		sb.Append(this.NormalizedHeaderHash);
		sb.Append("  ");
		sb.Append(this.NormalizedMessageID);
		return sb.ToString();
	}
}
