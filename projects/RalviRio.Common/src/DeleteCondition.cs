using System;
using System.Globalization;
using RalviRio.Common.Types;

// When a delete condition applies (DeleteCondition, shared by client and server, rests on it)
public enum DeletionTiming
{
	None,
	ImmediatelyAfterImport,
	AtLeastAfterImport,
	IfOlderThan,
}

/// <summary>
/// When an import profile deletes the imported messages in the source mailbox: never, right after the import, at least
/// a period after the import, or when older than a period. Stored in the profile settings as text: none is null,
/// "after-import", "at-least-after-import:{number}:{interval}", "if-older-than:{number}:{interval}" (interval day, week,
/// month or year).
/// </summary>
public sealed class DeleteCondition
{
	public static readonly DeleteCondition None = new DeleteCondition(DeletionTiming.None);
	public static readonly DeleteCondition ImmediatelyAfterImport = new DeleteCondition(DeletionTiming.ImmediatelyAfterImport);

	public DeleteCondition(DeletionTiming type)
		: this(type, DateInterval.Day, 0)
	{
	}

	public DeleteCondition(DeletionTiming type, DateInterval interval, int number)
	{
		Type = type;
		Interval = interval;
		Number = number;
	}

	public DeletionTiming Type { get; }

	public DateInterval Interval { get; }

	public int Number { get; }

	/// <summary>
	/// Whether an archived message may go from the source mailbox: arcDateUtc is when it was archived (null: just now),
	/// msgDateUtc its date.
	/// </summary>
	public bool CanDelete(DateTime? arcDateUtc, DateTime msgDateUtc)
	{
		DateTime now = DateTime.UtcNow;
		switch (Type)
		{
			case DeletionTiming.ImmediatelyAfterImport:
				return true;
			case DeletionTiming.AtLeastAfterImport:
				return DateCalculator.DateAdd(Interval, Number, arcDateUtc ?? now) <= now;
			case DeletionTiming.IfOlderThan:
				return DateCalculator.DateAdd(Interval, Number, msgDateUtc) <= now;
			default:
				return false;
		}
	}

	public string Serialize()
	{
		switch (Type)
		{
			case DeletionTiming.ImmediatelyAfterImport:
				return "after-import";
			case DeletionTiming.AtLeastAfterImport:
				return "at-least-after-import:" + Number.ToString(CultureInfo.InvariantCulture) + ":" + Interval.ToString().ToLowerInvariant();
			case DeletionTiming.IfOlderThan:
				return "if-older-than:" + Number.ToString(CultureInfo.InvariantCulture) + ":" + Interval.ToString().ToLowerInvariant();
			default:
				return null;
		}
	}

	/// <summary>
	/// The condition the text gives; None for null, blank or unknown text.
	/// </summary>
	public static DeleteCondition Deserialize(string text)
	{
		string[] parts = (text ?? string.Empty).Trim().Split(':');
		switch (parts[0])
		{
			case "after-import":
				return ImmediatelyAfterImport;
			case "at-least-after-import":
			case "if-older-than":
				int number;
				DateInterval interval;
				if (parts.Length == 3 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out number)
					&& Enum.TryParse(parts[2], true, out interval))
				{
					return new DeleteCondition(parts[0] == "if-older-than" ? DeletionTiming.IfOlderThan : DeletionTiming.AtLeastAfterImport, interval, number);
				}
				return None;
			default:
				return None;
		}
	}

	/// <summary>
	/// The condition as a sentence about the mailbox named.
	/// </summary>
	public string Format(string mailboxDisplayName)
	{
		return DeleteConditionSR.DeleteConditionFormat(FormatShort(), mailboxDisplayName);
	}

	/// <summary>
	/// The condition in a few words.
	/// </summary>
	public string FormatShort()
	{
		switch (Type)
		{
			case DeletionTiming.ImmediatelyAfterImport:
				return DeleteConditionSR.DeleteConditionImmediatelyAfterImport;
			case DeletionTiming.AtLeastAfterImport:
				return DeleteConditionSR.DeleteConditionAtLeastAfterImport(Number, Interval);
			case DeletionTiming.IfOlderThan:
				return DeleteConditionSR.DeleteConditionIfOlderThan(Number, Interval);
			default:
				return DeleteConditionSR.DeleteConditionNone;
		}
	}
}
