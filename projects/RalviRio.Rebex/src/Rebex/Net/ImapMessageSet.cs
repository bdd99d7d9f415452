/*
 * Collects IMAP message identifiers as a sorted list of ranges and renders them as a
 * comma-separated sequence such as "2:4,9". The identifiers are either mailbox sequence numbers or
 * encoded unique IDs, never both in one set. The first Add, AddRange or typed constructor fixes
 * which kind the set holds. For unique IDs it also fixes the UIDVALIDITY that every later ID must
 * share. Unique IDs travel as short base64 strings that pack a 32-bit validity and a 32-bit
 * message ID, and ParseUniqueId and BuildUniqueId convert between the two forms. Every public add
 * ends in Optimize, which sorts and merges the ranges; GetSequence joins them and checks the
 * caller's folder validity.
 */
#region Using directives
using System;
using System.Collections;
using System.Security.Permissions;
using System.Text;
using System.Runtime.InteropServices;
#endregion

namespace Rebex.Net
{
	/// <summary>
	/// A set of messages, used mostly in messaging operations such as select messages and get
	/// message envelopes and headers, according to the selection done in previous ImapSearch.
	/// </summary>
	[ComVisible(false)]
	public class ImapMessageSet
	{
		/// <summary>
		/// Holds ImapRange entries; after each public add they are sorted and merged by Optimize.
		/// </summary>
		private readonly ArrayList _list = new ArrayList();
		/// <summary>
		/// Unknown until the first add, then SequenceNumber or UniqueID; later adds of the other
		/// kind throw InvalidOperationException.
		/// </summary>
		private ImapIdType _type;
		/// <summary>
		/// UIDVALIDITY shared by every unique ID in the set; it stays 0 for sequence-number sets,
		/// which lets GetSequence skip its folder check for them.
		/// </summary>
		private uint _validity;

		/// <summary>
		/// Gets a set which includes all message identifiers recognized by IMAP.
		/// </summary>
		public static ImapMessageSet All
		{
			get
			{
				ImapMessageSet result = new ImapMessageSet();
				// AddRange accepts int.MaxValue as the upper bound, so this is the range
				// 1:int.MaxValue; a new instance is built on every get, so adding to it never
				// affects other callers.
				result.AddRange(1, int.MaxValue);
				return result;
			}
		}

		internal bool IsAll
		{
			get
			{
				// An empty set is never "all"; otherwise only the first range decides, which after
				// sorting is the lowest one.
				if (_list.Count == 0) return false;
				return ((ImapRange)_list[0]).IsAll;
			}
		}


		/// <summary>
		/// Returns a string representation of the current IMAP message set,
		/// e.g., "2:4,9,12,15:18".
		/// </summary>
		/// <returns>Message set sequence.</returns>
		public override string ToString()
		{
			return GetSequence().ToString();
		}

		/// <summary>
		/// Builds a sequence from the contents of this message set.
		/// </summary>
		/// <returns></returns>
		internal StringBuilder GetSequence()
		{
			return GetSequence(_validity);
		}

		/// <summary>
		/// Builds a sequence from the contents of this message set.
		/// </summary>
		/// <param name="validity">Expected UID validity of the set.</param>
		/// <returns></returns>
		internal StringBuilder GetSequence(uint validity)
		{
			// A set whose kind was never fixed, such as one from the parameterless constructor,
			// renders as an empty builder instead of throwing.
			if (_type == ImapIdType.Unknown) return new StringBuilder();

			// Only unique-ID sets carry a nonzero validity, and theirs must equal the folder's;
			// for example, a set built under validity 7 throws when the caller passes 8.
			if (_validity > 0 && validity != _validity) throw new ArgumentException("Specified message set contains messages that do not belong to the current folder.");

			// Reached when the kind is fixed but no range was stored, for example after new
			// ImapMessageSet(new int[0]).
			if (_list.Count == 0) throw new ImapException("Message set is empty.", ImapExceptionStatus.OperationFailure);

			StringBuilder result = new StringBuilder();
			for (int i = 0; i < _list.Count; i++)
			{
				// Ranges are separated by commas, and each ImapRange supplies its own text.
				if (i > 0) result.Append(',');
				result.Append(_list[i]);
			}
			return result;
		}

		internal ImapIdType Type
		{
			get
			{
				// An empty, untyped set reports SequenceNumber rather than Unknown.
				if (_type == ImapIdType.Unknown) return ImapIdType.SequenceNumber;
				return _type;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this set is a unique ID set.
		/// </summary>
		public bool IsUniqueIdSet
		{
			get
			{
				return _type == ImapIdType.UniqueID;
			}
		}

		/// <summary>
		/// Adds a message sequence number to the message set.
		/// </summary>
		/// <param name="sequenceNumber">Message sequence number.</param>
		/// <exception cref="InvalidOperationException">Message sequence numbers cannot be
		/// combined with unique IDs in a single message set.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Specified message sequence number is
		/// out of the valid range of values.</exception>
		public void Add(int sequenceNumber)
		{
			// The first add fixes the kind; validity is cleared because sequence numbers carry
			// none.
			if (_type == ImapIdType.Unknown)
			{
				_type = ImapIdType.SequenceNumber;
				_validity = 0;
			}
			else if (_type != ImapIdType.SequenceNumber)
			{
				throw new InvalidOperationException("Unique IDs and sequence numbers cannot be combined in a single message set.");
			}

			// int.MaxValue is refused for a single number; AddRangeFrom and All use it as the open
			// upper end of a range.
			if (sequenceNumber <= 0 || sequenceNumber == int.MaxValue)
			{
				throw Messages.CreateArgumentOutOfRangeException("sequenceNumber", sequenceNumber, "Specified sequence number is out of range. Must be greater than 0 and less than Int32.MaxValue.");
			}

			// Stored as a one-number range; Optimize then merges it with any neighbour that
			// Combine can join it to.
			_list.Add(new ImapRange((uint)sequenceNumber, (uint)sequenceNumber));
			Optimize();
		}

		/// <summary>
		/// Adds message (unique) identifiers to the message set.
		/// </summary>
		/// <param name="uniqueId">Unique ID.</param>
		/// <exception cref="ArgumentException">Specified message unique ID is not valid in the current folder.</exception>
		/// <exception cref="InvalidOperationException">Message sequence numbers cannot be
		/// combined with unique IDs in a single message set.</exception>
		public void Add(string uniqueId)
		{
			if (uniqueId == null)
				throw new ArgumentNullException("uniqueId");

			uint validity;
			uint id;
			// Parsing both validates the string and splits it into validity and ID.
			if (!ParseUniqueId(uniqueId, out validity, out id))
				throw new ArgumentException("Specified unique ID is invalid.", "uniqueId");

			// The first unique ID fixes the kind and adopts its validity; every later ID must
			// carry the same validity.
			if (_type == ImapIdType.Unknown)
			{
				_type = ImapIdType.UniqueID;
				_validity = validity;
			}
			else if (_type != ImapIdType.UniqueID)
			{
				throw new InvalidOperationException("Unique IDs and sequence numbers cannot be combined in a single message set.");
			}
			else if (validity != _validity)
			{
				throw new ArgumentException("Specified message unique ID is not valid in the current folder.", "uniqueId");
			}


			_list.Add(new ImapRange(id, id));
			Optimize();
		}

		/// <summary>
		/// Adds message sequence numbers to the message set.
		/// </summary>
		/// <param name="from">Lower bound in range <paramref name="from"/>:<paramref name="to"/>.</param>
		/// <param name="to">Upper bound in range <paramref name="from"/>:<paramref name="to"/>.</param>
		/// <exception cref="InvalidOperationException">Message sequence numbers cannot be
		/// combined with unique IDs in a single message set.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Specified message sequence number is
		/// out of the valid range of values.</exception>
		/// <exception cref="ArgumentException"><paramref name="to"/> is lower than
		/// <paramref name="from"/>.</exception>
		public void AddRange(int from, int to)
		{
			if (_type == ImapIdType.Unknown)
			{
				_type = ImapIdType.SequenceNumber;
				_validity = 0;
			}
			else if (_type != ImapIdType.SequenceNumber)
			{
				throw new InvalidOperationException("Unique IDs and sequence numbers cannot be combined in a single message set.");
			}

			// The lower bound must lie in 1 to int.MaxValue - 1, while the upper bound may be
			// int.MaxValue.
			if (from <= 0 || from == int.MaxValue)
			{
				throw Messages.CreateArgumentOutOfRangeException("from", from, "Specified sequence number is out of range. Must be greater than 0 and less than Int32.MaxValue.");
			}

			if (to <= 0)
			{
				throw Messages.CreateArgumentOutOfRangeException("to", to, "Specified sequence number is out of range. Must be greater than 0 and less than Int32.MaxValue.");
			}

			// Equal bounds are allowed and give a single-number range.
			if (to < from)
			{
				throw new ArgumentException("Lower bound is greater that upper bound.", "to");
			}

			// Both bounds are positive here, so the casts to uint keep their values.
			_list.Add(new ImapRange((uint)from, (uint)to));
			Optimize();
		}

		/// <summary>
		/// Adds message sequence numbers (until the last message in the mailbox) to the message
		/// set.
		/// </summary>
		/// <param name="from">A bound of the range from which to start.</param>
		public void AddRangeFrom(int from)
		{
			AddRangeFrom(from, IntervalBoundMode.Include);
		}

		/// <summary>
		/// Adds message sequence numbers (until the last message in the mailbox) to the message
		/// set.
		/// </summary>
		/// <param name="from">A bound of the range from which to start.</param>
		/// <param name="mode">Determines whether the low bound is regarded as an open or
		/// closed end of the interval.</param>
		public void AddRangeFrom(int from, IntervalBoundMode mode)
		{
			// Include uses from:int.MaxValue; Exclude raises the lower bound by one, so 10
			// exclusive becomes 11:int.MaxValue.
			if (mode == IntervalBoundMode.Include)
			{
				AddRange(from, int.MaxValue);
			}
			else
			{
				// from + 1 would overflow for int.MaxValue.
				if (from == int.MaxValue)
				{
					throw Messages.CreateArgumentOutOfRangeException("from", from, "Specified sequence number is out of range. Must be greater than 0 and less than Int32.MaxValue.");
				}

				// The shifted bound would be int.MaxValue, which AddRange rejects as a lower
				// bound, so this case is reported here with its own message.
				if (from == int.MaxValue - 1)
				{
					throw Messages.CreateArgumentOutOfRangeException("from", from, "Cannot exclude specified sequence number from the range.");
				}

				AddRange(from + 1, int.MaxValue);
			}
		}

		/// <summary>
		/// Adds message sequence numbers (from the first message in the mailbox) to the 
		/// message set.
		/// </summary>
		/// <param name="to">A bound of the range in which to end.</param>
		public void AddRangeTo(int to)
		{
			AddRangeTo(to, IntervalBoundMode.Include);
		}

		/// <summary>
		/// Adds message sequence numbers (from the first message in the mailbox) to the 
		/// message set.
		/// </summary>
		/// <param name="to">A bound of the range in which to end.</param>
		/// <param name="mode">Determines whether the upper bound is regarded as an open or
		/// closed end of the interval.</param>
		public void AddRangeTo(int to, IntervalBoundMode mode)
		{
			// Include uses 1:to; Exclude lowers the upper bound by one, so 10 exclusive becomes
			// 1:9.
			if (mode == IntervalBoundMode.Include)
			{
				AddRange(1, to);
			}
			else
			{
				// Checked before subtracting so that a non-positive value reports the out-of-range
				// message.
				if (to <= 0)
				{
					throw Messages.CreateArgumentOutOfRangeException("to", to, "Specified sequence number is out of range. Must be greater than 0 and less than Int32.MaxValue.");
				}

				// Excluding 1 would leave the empty range 1:0.
				if (to == 1)
				{
					throw Messages.CreateArgumentOutOfRangeException("to", to, "Cannot exclude specified sequence number from the range.");
				}

				AddRange(1, to - 1);
			}
		}

		/// <summary>
		/// Adds message (unique) identifiers to the message set.
		/// </summary>
		/// <param name="first">First unique ID in range <paramref name="first"/>:<paramref name="last"/>.</param>
		/// <param name="last">Last unique ID in range <paramref name="first"/>:<paramref name="last"/>.</param>
		/// <exception cref="ArgumentException">Specified message unique ID is
		/// not valid in the current folder.</exception>
		/// <exception cref="InvalidOperationException">Message sequence numbers
		/// cannot be combined with unique IDs in a single message set.</exception>
		public void AddRange(string first, string last)
		{
			if (first == null)
				throw new ArgumentNullException("first");
			if (last == null)
				throw new ArgumentNullException("last");

			uint triple_first_validity;
			uint triple_first_id;
			if (!ParseUniqueId(first, out triple_first_validity, out triple_first_id))
				throw new ArgumentException("Specified unique ID is invalid.", "first");

			uint triple_last_validity;
			uint triple_last_id;
            if (!ParseUniqueId(last, out triple_last_validity, out triple_last_id))
				throw new ArgumentException("Specified unique ID is invalid.", "last");

			// Both ends must share one validity; this is checked before the set's state changes,
			// so a failed call leaves the set as it was.
			uint validity = triple_first_validity;
            if (triple_first_validity != triple_last_validity)
				throw new ArgumentException("Specified message unique ID is not valid in the current folder.", "last");

			// Same kind and validity rules as Add(string), applied to the validity of the two
			// ends.
			if (_type == ImapIdType.Unknown)
			{
				_type = ImapIdType.UniqueID;
				_validity = validity;
			}
			else if (_type != ImapIdType.UniqueID)
			{
				throw new InvalidOperationException("Unique IDs and sequence numbers cannot be combined in a single message set.");
			}
			else if (validity != _validity)
			{
				throw new ArgumentException("Specified message unique ID is not valid in the current folder.", "last");
			}


            _list.Add(new ImapRange(triple_first_id, triple_last_id));
			Optimize();
		}

		/// <summary>
		/// Adds message (unique) identifiers (until the last message in the mailbox) to the
		/// message set.
		/// </summary>
		/// <param name="from">A bound of the range from which to start.</param>
		/// <exception cref="ArgumentException"><paramref name="from"/> is not a valid IMAP
		/// unique ID.</exception>
		public void AddRangeFrom(string from)
		{
			AddRangeFrom(from, IntervalBoundMode.Include);
		}

		/// <summary>
		/// Adds message (unique) identifiers (until the last message in the mailbox) to the
		/// message set.
		/// </summary>
		/// <param name="from">A bound of the range from which to start.</param>
		/// <param name="mode">Determines whether the low bound is regarded as an open or
		/// closed end of the interval.</param>
		/// <exception cref="ArgumentException"><paramref name="from"/> is not a valid IMAP
		/// unique ID.</exception>
		public void AddRangeFrom(string from, IntervalBoundMode mode)
		{
			if (from == null)
				throw new ArgumentNullException("from");

			uint fr_validity;
			uint fr_id;
			if (!ParseUniqueId(from, out fr_validity, out fr_id))
				throw new ArgumentException("Specified unique ID is invalid.", "from");

			// The upper end is rebuilt under the same validity with ID uint.MaxValue; for validity
			// 7 and ID 100 the range becomes 100:uint.MaxValue.
			if (mode == IntervalBoundMode.Include)
			{
				AddRange(from, BuildUniqueId(fr_validity, uint.MaxValue));
			}
			else
			{
				// fr_id + 1 would wrap to 0 for uint.MaxValue.
				if (fr_id == uint.MaxValue)
				{
					throw Messages.CreateArgumentOutOfRangeException("from", from, "Cannot exclude specified unique ID from the range.");
				}

				AddRange(BuildUniqueId(fr_validity, fr_id + 1), BuildUniqueId(fr_validity, uint.MaxValue));
			}
		}

		/// <summary>
		/// Adds message (unique) identifiers (from the first message in the mailbox) to the
		/// message set.
		/// </summary>
		/// <param name="to">A bound of the range in which to end.</param>
		/// <exception cref="ArgumentException"><paramref name="to"/> is not a valid IMAP
		/// unique ID.</exception>
		public void AddRangeTo(string to)
		{
			AddRangeTo(to, IntervalBoundMode.Include);
		}

		/// <summary>
		/// Adds message (unique) identifiers (from the first message in the mailbox) to the
		/// message set.
		/// </summary>
		/// <param name="to">A bound of the range in which to end.</param>
		/// <param name="mode">Determines whether the upper bound is regarded as an open or
		/// closed end of the interval.</param>
		/// <exception cref="ArgumentException"><paramref name="to"/> is not a valid IMAP unique
		/// ID.</exception>
		public void AddRangeTo(string to, IntervalBoundMode mode)
		{
			if (to == null)
				throw new ArgumentNullException("to");

			uint to_validity;
			uint to_id;
			if (!ParseUniqueId(to, out to_validity, out to_id))
				throw new ArgumentException("Specified unique ID is invalid.", "to");

			if (mode == IntervalBoundMode.Include)
			{
				// The lower end is ID 1 under the same validity, so the range covers 1 through
				// to_id.
				AddRange(BuildUniqueId(to_validity, 1), to);
			}
			else
			{
				// to_id - 1 would be 0, and ParseUniqueId rejects ID 0.
				if (to_id == 1)
				{
					throw Messages.CreateArgumentOutOfRangeException("to", to, "Cannot exclude specified unique ID from the range.");
				}

				AddRange(BuildUniqueId(to_validity, 1), BuildUniqueId(to_validity, to_id - 1));
			}
		}


		/// <summary>
		/// Creates an instance of <see cref="ImapMessageSet"/> with message
		/// (unique) IDs.
		/// </summary>
		public ImapMessageSet()
		{

		}

		/// <summary>
		/// Creates an instance of <see cref="ImapMessageSet"/> with a list
		/// of message sequence numbers.
		/// </summary>
		/// <param name="sequenceNumbers">Sequence numbers.</param>
		/// <exception cref="ArgumentOutOfRangeException">One or more of the
		/// specified message sequence numbers is out of the valid range of values.</exception>
		public ImapMessageSet(params int[] sequenceNumbers)
		{
			// Every entry is checked for positivity before any is stored, so a bad entry leaves
			// the list empty.
			if (sequenceNumbers == null)
				throw new ArgumentNullException("sequenceNumbers");

			// The kind is fixed even for an empty array, so GetSequence then throws "Message set
			// is empty" instead of returning an empty string.
			_type = ImapIdType.SequenceNumber;

			for (int i = 0; i < sequenceNumbers.Length; i++)
			{
				if (sequenceNumbers[i] <= 0)
				{
					throw Messages.CreateArgumentOutOfRangeException("sequenceNumbers[" + i + "]", sequenceNumbers[i], "Specified sequence number is out of range. Must be greater than 0 and less than Int32.MaxValue.");
				}
			}

			for (int i = 0; i < sequenceNumbers.Length; i++)
			{
				uint seqno = (uint)sequenceNumbers[i];
				_list.Add(new ImapRange(seqno, seqno));
			}

			// Sorting and merging run once after all numbers are added rather than once per
			// number.
			Optimize();
		}


		/// <summary>
		/// Reads Length directly, so callers check for null first. At most 12 characters are
		/// accepted. Left-padding with 'A', the base64 digit for zero, restores IDs that
		/// BuildUniqueId shortened, giving exactly 9 bytes. Byte 0 must be zero. Bytes 1–4 give the
		/// validity and bytes 5–8 the ID, both high byte first. ID 0 and malformed base64 yield
		/// false. Example: "EAAAAC" pads to "AAAAAAEAAAAC", which gives bytes 00 00 00 00 01 00 00
		/// 00 02, so validity is 1 and ID is 2.
		/// </summary>
		internal static bool ParseUniqueId(string uniqueId, out uint validity,
			out uint id)
		{
			validity = 0;
			id = 0;

			if (uniqueId.Length == 0)
				return false;
			if (uniqueId.Length > 12)
				return false;

			try
			{
				uniqueId = uniqueId.PadLeft(12, 'A');
				byte[] tripleArr = Convert.FromBase64String(uniqueId);
				if (tripleArr.Length != 9)
					return false;
				if (tripleArr[0] != 0x00)
					return false;
				id = (uint)(tripleArr[5] << 24) + (uint)(tripleArr[6] << 16) + (uint)(tripleArr[7] << 8) + (uint)(tripleArr[8]);
				if (id == 0)
					return false;
				validity = (uint)(tripleArr[1] << 24) + (uint)(tripleArr[2] << 16) + (uint)(tripleArr[3] << 8) + (uint)(tripleArr[4]);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		/// <summary>
		/// Inverse of ParseUniqueId: 9 bytes always encode to 12 base64 characters without '='
		/// padding. The leading 'A' characters, which are zero bits, are trimmed to shorten the
		/// string. For example, validity 1 and ID 2 produce "AAAAAAEAAAAC", which is trimmed to
		/// "EAAAAC".
		/// </summary>
		internal static string BuildUniqueId(uint validity, uint id)
		{
			byte[] tripleArr = new byte[9];

			tripleArr[0] = 0x00;
			tripleArr[1] = (byte)((validity >> 24) & 0xff);
			tripleArr[2] = (byte)((validity >> 16) & 0xff);
			tripleArr[3] = (byte)((validity >> 8) & 0xff);
			tripleArr[4] = (byte)((validity) & 0xff);

			tripleArr[5] = (byte)((id >> 24) & 0xff);
			tripleArr[6] = (byte)((id >> 16) & 0xff);
			tripleArr[7] = (byte)((id >> 8) & 0xff);
			tripleArr[8] = (byte)((id) & 0xff);
			return Convert.ToBase64String(tripleArr, 0, tripleArr.Length).TrimStart(new char[] { 'A' });
		}


		/// <summary>
		/// Parses a unique ID to its UIDVALIDITY and UIDNEXT parts.
		/// </summary>
		/// <param name="uniqueId">IMAP unique ID in its base64 form.</param>
		/// <param name="validity">UIDVALIDITY part.</param>
		/// <param name="id">UIDNEXT part.</param>
		/// <returns>Returns <b>true</b> if successful; <b>false</b> if
		/// error occurred while parsing the value.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="uniqueId"/> is <b>null</b>.</exception>
		public static bool ParseUniqueId(string uniqueId, out long validity, out long id)
		{
			// Unlike the internal overload, this one throws on null; the parsed uint parts are
			// widened to long.
			if (uniqueId == null)
				throw new ArgumentNullException("uniqueId");

			validity = 0;
			id = 0;

			uint v;
			uint i;
			if (!ParseUniqueId(uniqueId, out v, out i))
				return false;

			validity = v;
			id = i;
			return true;
		}

		/// <summary>
		/// Builds an IMAP unique identifier from its UIDVALIDITY and UIDNEXT parts.
		/// </summary>
		/// <param name="validity">UIDVALIDITY part.</param>
		/// <param name="id">UIDNEXT part.</param>
		/// <returns>IMAP unique ID in its base64 form.</returns>
		/// <exception cref="ArgumentOutOfRangeException">One or more of the specified values
		/// is out of range.</exception>
		public static string BuildUniqueId(long validity, long id)
		{
			// Both bounds are the uint range, so the casts below lose nothing.
			if (validity < 0L || validity > 4294967295L)
			{
				throw Messages.CreateArgumentOutOfRangeException("validity", validity, "Argument is out of range of valid values.");
			}
			if (id < 0L || id > 4294967295L)
			{
				throw Messages.CreateArgumentOutOfRangeException("id", id, "Argument is out of range of valid values.");
			}

			return BuildUniqueId((uint)validity, (uint)id);
		}


		/// <summary>
		/// Creates an instance of <see cref="ImapMessageSet"/> with a list
		/// of message (unique) IDs.
		/// </summary>
		/// <param name="uniqueIds">Unique IDs.</param>
		/// <exception cref="ArgumentException">Specified IDs are not valid IMAP unique IDs
		/// or they describe messages in more than one folder.</exception>
		public ImapMessageSet(params string[] uniqueIds)
		{
			// IDs are all parsed and checked against the first ID's validity before any is stored,
			// so a failure leaves the list empty.
			if (uniqueIds == null)
				throw new ArgumentNullException("uniqueIds");

			_type = ImapIdType.UniqueID;

			uint[] ids = new uint[uniqueIds.Length];

			for (int i = 0; i < uniqueIds.Length; i++)
			{
				uint validity;
				uint id;
				if (!ParseUniqueId(uniqueIds[i], out validity, out id))
					throw new ArgumentException("Specified unique ID is invalid.", "uniqueIds");
				if (id == 0)
					throw new ArgumentException("Specified unique ID is invalid.", "uniqueIds");
				if (i == 0)
					_validity = validity;
				else if (validity != _validity)
					throw new ArgumentException("Specified unique IDs do not describe messages in a single folder.", "uniqueIds");

				ids[i] = id;
			}

			for (int i = 0; i < ids.Length; i++)
			{
				_list.Add(new ImapRange(ids[i], ids[i]));
			}

			Optimize();
		}


		/// <summary>
		/// Create instance of <see cref="ImapMessageSet"/> from
		/// specified type and validity.
		/// </summary>
		/// <param name="type">IMAP ID type.</param>
		/// <param name="validity">UIDVALIDITY part of IDs.</param>
		internal ImapMessageSet(ImapIdType type, uint validity)
		{
			// No validation is done here; Build relies on this constructor and stores its single
			// entry through AddInternal.
			_type = type;
			_validity = validity;
		}

		/// <summary>
		/// Appends without kind checks, sorting or merging; a set filled by several calls needs
		/// Optimize to become sorted and merged.
		/// </summary>
		internal void AddInternal(uint id)
		{
			_list.Add(new ImapRange(id, id));
		}

		internal int Count => _list.Count;

		/// <summary>
		/// Sorts with ImapRange's ordering, then walks adjacent pairs. When Combine returns a
		/// merged range, the pair is replaced by it and i steps back one, so the merged range is
		/// compared with the next entry. At i = 0 the step back gives -1, and the loop increment
		/// returns it to 0.
		/// </summary>
		internal void Optimize()
		{
			_list.Sort();

			for (int i = 0; i < _list.Count - 1; i++)
			{
				ImapRange range = (ImapRange)_list[i];
				ImapRange range_next = (ImapRange)_list[i + 1];

				range = range.Combine(range_next);
				if (range != null)
				{
					// Removing entry i shifts the next range into slot i, which is then
					// overwritten with the merged range.
					_list.RemoveAt(i);
					_list[i] = range;
					i--;
				}
			}
		}


		/// <summary>
		/// Checks a unique ID the way the add methods do, without touching any set.
		/// </summary>
		internal static void Validate(string uniqueId)
		{
			if (uniqueId == null)
				throw new ArgumentNullException("uniqueId");

			uint validity;
			uint id;
			if (!ParseUniqueId(uniqueId, out validity, out id))
				throw new ArgumentException("Specified unique ID is invalid.", "uniqueId");
		}

		internal static void Validate(int sequenceNumber)
		{
			if (sequenceNumber <= 0 || sequenceNumber == int.MaxValue)
			{
				throw Messages.CreateArgumentOutOfRangeException("sequenceNumber", sequenceNumber, "Specified sequence number is out of range. Must be greater than 0 and less than Int32.MaxValue.");
			}
		}

		/// <summary>
		/// Builds a one-element set carrying the ID's own validity; one entry needs no Optimize.
		/// </summary>
		internal static ImapMessageSet Build(string uniqueId)
		{
			if (uniqueId == null)
				throw new ArgumentNullException("uniqueId");

			uint validity;
			uint id;
			if (!ParseUniqueId(uniqueId, out validity, out id))
				throw new ArgumentException("Specified unique ID is invalid.", "uniqueId");

			ImapMessageSet set = new ImapMessageSet(ImapIdType.UniqueID, validity);
			set.AddInternal(id);
			return set;
		}

		internal static ImapMessageSet Build(int sequenceNumber)
		{
			if (sequenceNumber <= 0 || sequenceNumber == int.MaxValue)
			{
				throw Messages.CreateArgumentOutOfRangeException("sequenceNumber", sequenceNumber, "Specified sequence number is out of range. Must be greater than 0 and less than Int32.MaxValue.");
			}

			ImapMessageSet set = new ImapMessageSet(ImapIdType.SequenceNumber, 0);
			set.AddInternal((uint)sequenceNumber);
			return set;
		}

		/// <summary>
		/// A single shared instance created once from All; unlike All, every user sees the same
		/// object, so anything added to it would be seen by all of them.
		/// </summary>
		internal static readonly ImapMessageSet InternalAll = All;
	}
}
