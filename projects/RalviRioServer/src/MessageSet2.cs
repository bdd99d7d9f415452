using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Rebex.Net;

/// <summary>
/// Represents list of ranges of unique IDs or sequence numbers.
/// </summary>
internal sealed class MessageSet2
{
	private readonly List<SequenceRange> _ranges;
	private int _lastContainsValue;
	private int _lastContainsRange;

	/// <summary>
	/// Initializes a new instance of the <see cref="MessageSet2"/> class.
	/// </summary>
	public MessageSet2()
	{
		_ranges = new List<SequenceRange>();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="MessageSet2"/> class by specifying list of IDs.
	/// </summary>
	/// <param name="ids">List of IDs.</param>
	/// <exception cref="ArgumentNullException"><paramref name="ids"/> is <b>null</b>.</exception>
	/// <exception cref="ArgumentException">Either <paramref name="ids"/> is empty, or it contains negative items.</exception>
	public MessageSet2(int[] ids)
		: this()
	{
		if (ids == null)
		{
			throw new ArgumentNullException("ids");
		}
		if (ids.Length == 0)
		{
			throw new ArgumentException("Array cannot be empty.", "ids");
		}
		if (ids[0] < 0)
		{
			throw new ArgumentException("Invalid Sequence number array.", "ids");
		}

		int min = ids[0];
		int max = min;

		for (int i = 1; i < ids.Length; i++)
		{
			if (ids[i] < 0)
			{
				throw new ArgumentException("Invalid Sequence number array.", "ids");
			}
			if (ids[i] == max + 1)
			{
				max++;
			}
			else
			{
				AddRange(new SequenceRange(min, max));
				min = max = ids[i];
			}
		}
		AddRange(new SequenceRange(min, max));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="MessageSet2"/> class by specifying a message set.
	/// </summary>
	/// <param name="messageSet">Message set.</param>
	/// <exception cref="ArgumentException"><paramref name="messageSet"/> is invalid or does not contain any positive-number IDs.</exception>
	/// <see href="http://tools.ietf.org/html/rfc3501#section-9">IMAP4 formal syntax - "simple&nbsp;set", "set"</see>
	public MessageSet2(string messageSet)
		: this()
	{
		string[] items = messageSet.Split(',');
		foreach (string item in items)
		{
			int colon = item.IndexOf(':');
			if (colon < 0)
			{
				int.TryParse(item, out var id);
				if (id <= 0)
				{
					throw new ArgumentException("Invalid message set.", "messageSet");
				}
				AddRange(new SequenceRange(id, id));
			}
			else
			{
				int.TryParse(item.Substring(0, colon), out var min);
				if (min <= 0)
				{
					throw new ArgumentException("Invalid message set.", "messageSet");
				}
				string maxStr = item.Substring(colon + 1);
				int max;
				if (maxStr == "*")
				{
					max = int.MaxValue;
				}
				else
				{
					int.TryParse(maxStr, out max);
					if (max <= 0)
					{
						throw new ArgumentException("Invalid message set.", "messageSet");
					}
				}
				if (max >= min)
				{
					AddRange(new SequenceRange(min, max));
				}
			}
		}
		if (_ranges.Count == 0)
		{
			throw new ArgumentException("Invalid message set.");
		}
	}

	/// <summary>
	/// Retrieves a new ID list by intersecting two lists.
	/// </summary>
	public static MessageSet2 Intersect(MessageSet2 a, MessageSet2 b)
	{
		MessageSet2 result = new MessageSet2();
		foreach (SequenceRange rangeA in a._ranges)
		{
			foreach (SequenceRange rangeB in b._ranges)
			{
				if (rangeB.Min > rangeA.Max)
					continue;
				if (rangeA.Min > rangeB.Max)
					continue;

				result._ranges.Add(new SequenceRange(
					Math.Max(rangeA.Min, rangeB.Min),
					Math.Min(rangeA.Max, rangeB.Max)));
			}
		}
		return result;
	}

	/// <summary>
	/// Adds a new range to the list.
	/// </summary>
	/// <param name="from">Start of the range.</param>
	/// <param name="to">End of the range.</param>
	public void AddRange(int from, int to)
	{
		AddRange(new SequenceRange(from, to));
	}
	private void AddRange(SequenceRange r)
	{
		// find appropriate position for r
		for (int i = _ranges.Count - 1; i >= 0; i--)
		{
			SequenceRange rr = _ranges[i];

			// test whether r is overlapping rr
			if (rr.Min <= r.Max + 1 && r.Min <= rr.Max + 1)
			{
				// ranges overlap or are consequent - so merge them
				r = new SequenceRange(Math.Min(rr.Min, r.Min), Math.Max(rr.Max, r.Max));
				_ranges.RemoveAt(i);
			}
			else if (r.Min > rr.Min)
			{
				_ranges.Insert(i + 1, r);
				_lastContainsValue = 0;
				_lastContainsRange = 0;
				return;
			}
		}
		_ranges.Insert(0, r);
		_lastContainsValue = 0;
		_lastContainsRange = 0;
	}

	/// <summary>
	/// Adds a specified offset to all range items.
	/// </summary>
	/// <param name="offset">Offset to be added.</param>
	public void Move(int offset)
	{
		for (int i = 0; i < _ranges.Count; i++)
		{
			SequenceRange range = _ranges[i];
			range.Min += offset;
			range.Max += offset;
			_ranges[i] = range;
		}
	}

	/// <summary>
	/// Returns a value indicating whether the list contains a specified ID.
	/// </summary>
	/// <param name="id">The ID to locate in the list.</param>
	/// <exception cref="ArgumentOutOfRangeException"><paramref name="id"/> is zero or negative.</exception>
	public bool Contains(int id)
	{
		if (id <= 0)
		{
			throw new ArgumentOutOfRangeException("id", id, "ID has to be a positive number.");
		}

		if (_lastContainsValue > id)
		{
			_lastContainsValue = id;
			_lastContainsRange = 0;
		}
		_lastContainsValue = id;

		while (_lastContainsRange < _ranges.Count)
		{
			if (id < _ranges[_lastContainsRange].Min)
				return false;

			if (id <= _ranges[_lastContainsRange].Max)
				return true;

			_lastContainsRange++;
		}
		return false;
	}

	/// <summary>
	/// Converts the ranges to array representation.
	/// </summary>
	public int[] ToArray()
	{
		List<int> ids = new List<int>();
		foreach (SequenceRange r in _ranges)
		{
			for (long i = r.Min; i <= r.Max; i++)
			{
				ids.Add((int)i);
			}
		}
		return ids.ToArray();
	}

	public ImapMessageSet ToSequenceNumberMessageSet()
	{
		ImapMessageSet result = new ImapMessageSet();
		foreach (SequenceRange range in _ranges)
		{
			result.AddRange(range.Min, range.Max);
		}
		return result;
	}

	public ImapMessageSet ToUniqueIdMessageSet(long validity)
	{
		ImapMessageSet result = new ImapMessageSet();
		foreach (SequenceRange range in _ranges)
		{
			string uidMin = ImapMessageSet.BuildUniqueId(validity, range.Min);
			string uidMax = ImapMessageSet.BuildUniqueId(validity, range.Max);
			result.AddRange(uidMin, uidMax);
		}
		return result;
	}

	/// <summary>
	/// Implements a basic conversion to string.
	/// </summary>
	public override string ToString()
	{
		if (_ranges.Count == 0)
			return "";

		StringBuilder sb = new StringBuilder();
		foreach (SequenceRange r in _ranges)
		{
			sb.Append(r);
			sb.Append(',');
		}
		sb.Remove(sb.Length - 1, 1);
		return sb.ToString();
	}
}

internal struct SequenceRange
{
	public int Min;
	public int Max;

	public SequenceRange(int min, int max)
	{
		Min = Math.Min(min, max);
		Max = Math.Max(min, max);
	}
	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", Min, Max);
	}
}
