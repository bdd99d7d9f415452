/*
 * Holds an inclusive range of message numbers and writes it in IMAP sequence-set syntax, where a
 * range reaching int.MaxValue becomes the open-ended * form.
 */
using System;
using System.Globalization;

namespace Rebex.Net
{
    internal class ImapRange : IComparable
	{
		private uint _from;
		private uint _to;

		public ImapRange(uint from, uint to)
		{
            // Endpoints are ordered so that _from <= _to; for example (9, 3) becomes 3..9.
            _from = Math.Min(from, to);
            _to = Math.Max(from, to);
		}

		public override string ToString()
		{
			// Examples: 5..5 gives "5", 5..6 gives "5,6", 5..9 gives "5:9", and 5..int.MaxValue
			// gives "5:*".
			if (_from == _to)
				return _from.ToString(CultureInfo.InvariantCulture);

			// can't do anyway more efficient
			if (_from == _to - 1u)
				return StringUtil.Format("{0},{1}", _from, _to);

			if (_to < int.MaxValue)
				return StringUtil.Format("{0}:{1}", _from, _to);

			// to = max -> return x:*
			return StringUtil.Format("{0}:*", _from);
		}

		public bool Contains(uint id)
		{
			return _from <= id && id <= _to;
		}

		public ImapRange Combine(ImapRange range)
		{
			// Merges when the other range starts inside this one or right after it. For example,
			// 3..5 with 6..8 gives 3..8, while 3..5 with 7..8 gives null.
			if (Contains(range._from) || _to == range._from - 1u)
				return new ImapRange(_from, Math.Max(_to, range._to));

			return null;
		}

		public static readonly ImapRange All = new ImapRange(1, int.MaxValue);

		public bool IsAll
		{
			get { return _from == 1 && _to == int.MaxValue; }
		}

		public int CompareTo(object obj)
		{
			ImapRange range = (ImapRange)obj;
			return _from.CompareTo(range._from);
		}
	}
}
