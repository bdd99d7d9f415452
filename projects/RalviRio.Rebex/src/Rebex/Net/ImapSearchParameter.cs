/*
 * Builds IMAP SEARCH criteria as an immutable tree. Static factories check their arguments and
 * create leaf nodes that hold a keyword plus its values, while And, Or and Not create inner nodes
 * over other parameters. The connection code calls CheckEncoding to learn whether every string in
 * the tree survives the chosen character set and whether any of them is non-ASCII. It then calls
 * AddTo to flatten the tree into the token list of the SEARCH command, with dates as
 * day-month-year text, message sets as sequence text and groups marked by bracket tokens. ToString
 * reuses AddTo to produce a readable, quoted form of the same criteria.
 */
using System;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;

namespace Rebex.Net
{
	/// <summary>
	/// Represents a message search parameter.
	/// </summary>
	/// <example>
	/// <para><b>[C#]</b></para>
	/// <code>
	/// // Create the criteria defining that we are searching for messages with subject 
	/// // 'meeting' that arrived in the last week.
	/// //
	/// ImapSearchParameter parameter = ImapSearchParameter.And(
	///		ImapSearchParameter.Subject("meeting"),
	///		ImapSearchParameter.Arrived(DateTime.Now.AddDays(-7), DateTime.MaxValue)
	///	);
	/// 
	/// // Display the number of matching messages.
	/// //
	/// int count = imap.GetMessageCount(ImapFilter.All, parameter);
	/// Console.WriteLine(count);
	///
	/// // Display the matching messages.
	/// //
	/// ImapMessageCollection messages = imap.GetMessageList(ImapFilter.All, parameter);
	/// foreach (ImapMessage message in messages)
	///		Console.WriteLine(message.Subject);
	/// </code>
	/// <para><b>[Visual Basic]</b></para>
	/// <code>
	/// ' Create the criteria defining that we are searching for messages with subject 
	/// ' 'meeting' that arrived in the last week.
	/// '
	/// Dim parameter As ImapSearchParameter
	/// parameter = ImapSearchParameter.And( _
	///		ImapSearchParameter.Subject("meeting"), _
	///		ImapSearchParameter.Arrived(DateTime.Now.AddDays(-7), DateTime.MaxValue) _
	///	)
	/// 
	/// ' Display the number of matching messages.
	/// '
	/// Dim count As Integer
	/// count = imap.GetMessageCount(ImapFilter.All, parameter)
	/// Console.WriteLine(count)
	///
	/// ' Display the matching messages.
	/// '
	/// Dim messages As ImapMessageCollection
	/// messages = imap.GetMessageList(ImapFilter.All, parameter)
	/// Dim message As ImapMessage
	/// For Each message In messages
	///		Console.WriteLine(message.Subject)
	///		Next
	/// </code>
	/// </example>
	/// <remarks>
	/// <para>
	/// If a non-ASCII character of the query is not in the server character set, it is omitted.
	/// The server also may treat a case-insensitive search for an accented character
	/// the same as a search for the non-accented form; for example, a search for
	/// "resume" matches "resume" and "resume'" but not "r&eacute;sum&eacute;".
	/// This may or may not be the case with all characters, depending on the server
	/// implementation.
	/// </para>
	/// <para>
	/// The matching is performed on the decoded form of the header field. For example, a search for
	/// "Smith" will match messages with strings such as "=?US-ASCII?Q?Smith?=", and
	/// "=?ISO-8859-1?Q?Sm=EDth?=", but will not match "=?US-ASCII?Q?Sm?==?ISO-8859-1?Q?=EDth?=".
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public class ImapSearchParameter
	{
		/// <summary>
		/// Date-only sentinels: an Arrived or Sent lower bound equal to MinDate means no lower
		/// bound, and an upper bound equal to MaxDate means no upper bound.
		/// </summary>
		private static readonly DateTime MinDate = DateTime.MinValue.Date;
		private static readonly DateTime MaxDate = DateTime.MaxValue.Date;

		/// <summary>
		/// Leaf for keyword nodes, otherwise the logical operator; it tells which of _children and
		/// _values the constructor filled, the other staying null.
		/// </summary>
		private readonly ImapSearchParameterType _type;
		/// <summary>
		/// Operands of an And, Or or Not node; null for leaves.
		/// </summary>
		private readonly ImapSearchParameter[] _children;
		/// <summary>
		/// Leaf tokens in command order: usually a keyword string followed by its arguments, such
		/// as "SINCE" and a DateTime, or only an ImapMessageSet for a plain sequence-number set.
		/// </summary>
		private readonly object[] _values;
		/// <summary>
		/// English month abbreviations indexed by DateTime.Month minus one, used by Format.
		/// </summary>
		private static readonly string[] _months = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

		/// <summary>
		/// Gets the search parameter type.
		/// </summary>
		public ImapSearchParameterType Type {
			get { return _type; }
		}

		/// <summary>
		/// Gets the number of children.
		/// </summary>
		public int ChildCount {
			// Leaves have no children array, so they report zero children.
			get { return _children == null ? 0 : _children.Length; }
		}

		/// <summary>
		/// Gets the child parameter at the specified index.
		/// </summary>
		public ImapSearchParameter this[int index] {
			get { return _children[index]; }
		}

		/// <summary>
		/// Gets the name of the criteria. Returns <see langword="null"></see>
		/// if <see cref="Type"/> is not <see cref="ImapSearchParameterType.Leaf"/>.
		/// </summary>
		public string Name {
			// A leaf whose first value is not a string was built by MessageSet from a
			// sequence-number set, which has no keyword, so it is reported as NUMBER.
			get {
				if (_type != ImapSearchParameterType.Leaf)
					return null;
				string name = _values[0] as string;
				return name == null ? "NUMBER" : name;
			}
		}

		/// <summary>
		/// Gets the value of the criteria. Returns <see langword="null"></see>
		/// if <see cref="Type"/> is not <see cref="ImapSearchParameterType.Leaf"/>.
		/// </summary>
		public object Value {
			// Picks the argument out of the leaf layout. A bare message set is itself the value,
			// and a keyword-only leaf such as SEEN has none. A HEADER leaf yields its field name
			// and term as a two-element array, and every other leaf yields its single argument,
			// for example the DateTime of ON or the long of LARGER.
			get {
				if (_type != ImapSearchParameterType.Leaf)
					return null;
				if (_values[0] is ImapMessageSet)
					return _values[0];
				if (_values.Length == 1)
					return null;
				// Only leaves built by Header have the name HEADER, and their values are keyword,
				// field name and term.
				if (Name == "HEADER")
					return new string[] { (string)_values[1], (string)_values[2] };
				return _values[1];
			}
		}

		/// <summary>
		/// Inner-node constructor; the public factories only create And and Or nodes with two or
		/// more children and Not nodes with exactly one.
		/// </summary>
		private ImapSearchParameter(ImapSearchParameterType type, params ImapSearchParameter[] args)
		{
			_type = type;
			_children = args;
		}

		/// <summary>
		/// Leaf constructor; the array is stored as given and later walked in order by AddTo and
		/// CheckEncoding.
		/// </summary>
		private ImapSearchParameter(params object[] query)
		{
			_type = ImapSearchParameterType.Leaf;
			_values = query;
		}

		/// <summary>
		/// Lets factories write CreateLeaf("FROM", address); the params array becomes the leaf's
		/// token list.
		/// </summary>
		private static ImapSearchParameter CreateLeaf(params object[] query)
		{
			return new ImapSearchParameter(query);
		}

		/// <summary>
		/// Walks the whole tree and returns false as soon as one string value fails to round-trip
		/// through the encoding. The ascii flag is only ever lowered: it keeps the caller's value
		/// until the first character above 127 is found, after which no more characters are scanned
		/// for it. Non-string values such as dates, sizes and message sets are skipped.
		/// </summary>
		internal bool CheckEncoding(Encoding encoding, ref bool ascii)
		{
			switch (_type)
			{
				case ImapSearchParameterType.And:
				case ImapSearchParameterType.Or:
				case ImapSearchParameterType.Not:
					for (int i = 0; i < _children.Length; i++)
					{
						if (!_children[i].CheckEncoding(encoding, ref ascii))
							return false;
					}
					return true;
				case ImapSearchParameterType.Leaf:
					for (int i = 0; i < _values.Length; i++)
					{
						string str = _values[i] as string;
						if (str == null) continue;
						// The ASCII scan stops at the first non-ASCII character anywhere in the
						// tree; the round-trip check below still runs for every string.
						if (ascii)
						{
							for (int j = 0; j < str.Length; j++)
							{
								if (str[j] > 127)
								{
									ascii = false;
									break;
								}
							}
						}
						// A string that does not come back unchanged after encoding and decoding
						// cannot be sent in this character set as written, so the whole check
						// fails.
						byte[] bytes = encoding.GetBytes(str);
						string str2 = encoding.GetString(bytes, 0, bytes.Length);
						if (str != str2)
							return false;
					}
					return true;
				default:
					throw new Exception("Invalid use of method.");
			}
		}

		/// <summary>
		/// Appends this node's tokens to list in wire order: plain strings, the shared bracket
		/// tokens and message-set sequence text. Quoting of strings is left to the consumer of the
		/// list. When useHeaderAddressSearch is true, address criteria are rewritten as generic
		/// HEADER searches.
		/// </summary>
		internal void AddTo(IList list, bool useHeaderAddressSearch)
		{
			switch (_type)
			{
				// Concatenated search keys are combined by conjunction, so an And node emits its
				// children one after another with no brackets.
				case ImapSearchParameterType.And:
					if (_children.Length < 2)
						throw new Exception("Invalid count of arguments.");
					for (int i = 0; i < _children.Length; i++)
						_children[i].AddTo(list, useHeaderAddressSearch);
					break;
				case ImapSearchParameterType.Or:
					if (_children.Length < 2)
						throw new Exception("Invalid count of arguments.");
					// IMAP OR takes exactly two operands, so OrAddTo nests the children into a
					// balanced tree of binary ORs.
					OrAddTo(list, useHeaderAddressSearch, 0, _children.Length);
					break;
				case ImapSearchParameterType.Not:
					if (_children.Length != 1)
						throw new Exception("Invalid count of arguments.");
					// A keyword-only leaf such as SEEN is one token, so NOT SEEN needs no
					// grouping. Anything longer, such as FROM with its address or a nested OR, is
					// bracketed so that NOT applies to the whole group, as in NOT (FROM x).
					if (_children[0].Type == ImapSearchParameterType.Leaf && _children[0]._values.Length == 1)
					{
						list.Add("NOT");
						_children[0].AddTo(list, useHeaderAddressSearch);
					}
					else
					{
						list.Add("NOT");
						list.Add(ImapSpecialString.LeftBracket);
						_children[0].AddTo(list, useHeaderAddressSearch);
						list.Add(ImapSpecialString.RightBracket);
					}
					break;
				case ImapSearchParameterType.Leaf:
					// With the flag set, FROM x is emitted as HEADER FROM x; index 1 holds the
					// address given to the factory.
					if (useHeaderAddressSearch)
					{
						string name = _values[0] as string;
						if (name == "FROM" || name == "TO" || name == "CC" || name == "BCC")
						{
							list.Add("HEADER");
							list.Add(name);
							list.Add(_values[1]);
							return;
						}
					}
					// Each value becomes one token. Dates go through Format, bracket tokens pass
					// unchanged, message sets become their sequence text, and anything else, such
					// as the numbers of LARGER and SMALLER, goes through ToString.
					for (int i = 0; i < _values.Length; i++)
					{
						object value = _values[i];
						if (value is DateTime)
						{
							list.Add(Format((DateTime)value));
						}
						else if (value is ImapSpecialString)
						{
							list.Add(value);
						}
						else if (value is ImapMessageSet)
						{
							list.Add(((ImapMessageSet)value).GetSequence());
						}
						else
						{
							list.Add(value.ToString());
						}
					}
					break;
				default:
					throw new Exception("Invalid use of method.");
			}
		}

		/// <summary>
		/// Emits the children in the range from left up to right as nested binary ORs, splitting at
		/// the midpoint. Example with five children c0 to c4: middle is 2, giving OR (OR (c0) (c1))
		/// (OR (c2) (OR (c3) (c4))). Nesting depth therefore grows with the logarithm of the count
		/// rather than linearly.
		/// </summary>
		private void OrAddTo(IList list, bool useHeaderAddressSearch, int left, int right)
		{
			int count = right - left;
			// AddTo passes at least two children and each split leaves at least one on either
			// side, so this throws only on direct misuse.
			if (count <= 0)
				throw new Exception("Invalid use of method.");
			if (count == 1)
			{
				_children[left].AddTo(list, useHeaderAddressSearch);
			}
			else if (count == 2)
			{
				list.Add("OR");
				list.Add(ImapSpecialString.LeftBracket);
				_children[left].AddTo(list, useHeaderAddressSearch);
				list.Add(ImapSpecialString.RightBracket);
				list.Add(ImapSpecialString.LeftBracket);
				_children[left + 1].AddTo(list, useHeaderAddressSearch);
				list.Add(ImapSpecialString.RightBracket);
			}
			else
			{
				int middle = (left + right) / 2;
				list.Add("OR");
				list.Add(ImapSpecialString.LeftBracket);
				OrAddTo(list, useHeaderAddressSearch, left, middle);
				list.Add(ImapSpecialString.RightBracket);
				list.Add(ImapSpecialString.LeftBracket);
				OrAddTo(list, useHeaderAddressSearch, middle, right);
				list.Add(ImapSpecialString.RightBracket);
			}
		}

		/// <summary>
		/// Returns a string that represents the current <see cref="ImapSearchParameter"/>.
		/// </summary>
		/// <returns>A string that represents the current <see cref="ImapSearchParameter"/>.</returns>
		public override string ToString()
		{
			// Builds the token list without header rewriting, then joins the tokens with spaces,
			// except right after a left bracket or right before a right bracket. String tokens
			// pass through ImapTools.QuoteIfNeeded. Example: NotFrom yields the tokens NOT, (,
			// FROM, address, ), which join as NOT (FROM address), with the address quoted as
			// QuoteIfNeeded decides.
			ArrayList list = new ArrayList();
			AddTo(list, false);
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < list.Count; i++)
			{
				// Bracket tokens are recognised by reference against the shared LeftBracket and
				// RightBracket instances.
				if (i > 0 && list[i - 1] != (object)ImapSpecialString.LeftBracket && list[i] != (object)ImapSpecialString.RightBracket)
					builder.Append(' ');
				string s = list[i] as string;
				if (s != null)
					builder.Append(ImapTools.QuoteIfNeeded(s));
				else
					builder.Append(list[i]);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Drops null entries before counting, so And(x, null) behaves like And(x) and returns x,
		/// while an array holding only nulls is rejected as empty. A new array is built only when
		/// nulls are present; otherwise the caller's own array is returned and kept as the node's
		/// children.
		/// </summary>
		private static ImapSearchParameter[] CheckParameters(ImapSearchParameter[] parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (Array.IndexOf(parameters, null) >= 0)
			{
				ArrayList list = new ArrayList();
				foreach (ImapSearchParameter parameter in parameters)
				{
					if (parameter != null)
						list.Add(parameter);
				}
				parameters = (ImapSearchParameter[])list.ToArray(typeof(ImapSearchParameter));
			}
			if (parameters.Length == 0)
				throw new ArgumentException("At least one search parameter must be specified.", "parameters");
			return parameters;
		}

		/// <summary>
		/// Creates a new search parameter that represents a logical conjunction of the specified parameters. 
		/// </summary>
		/// <param name="parameters">An array of parameters.</param>
		/// <returns>A new search parameter.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="parameters"></paramref> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="parameters"></paramref> is empty.</exception>
		public static ImapSearchParameter And(params ImapSearchParameter[] parameters)
		{
			parameters = CheckParameters(parameters);
			// A single operand needs no wrapping and is returned as is, so AddTo never meets a
			// one-child And built here.
			if (parameters.Length == 1)
				return parameters[0];
			return new ImapSearchParameter(ImapSearchParameterType.And, parameters);
		}

		/// <summary>
		/// Creates a new search parameter that represents a logical disjunction of the specified parameters. 
		/// </summary>
		/// <param name="parameters">An array of parameters.</param>
		/// <returns>A new search parameter.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="parameters"></paramref> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="parameters"></paramref> is empty.</exception>
		public static ImapSearchParameter Or(params ImapSearchParameter[] parameters)
		{
			parameters = CheckParameters(parameters);
			// As with And, one operand is returned unwrapped, since a one-operand OR cannot be
			// written in IMAP.
			if (parameters.Length == 1)
				return parameters[0];
			return new ImapSearchParameter(ImapSearchParameterType.Or, parameters);
		}

		/// <summary>
		/// Creates a new search parameter that represents NOT operator of specified parameter.
		/// </summary>
		/// <param name="parameter">Another parameter.</param>
		/// <returns>A new search parameter.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="parameter"></paramref> is <see langword="null"></see>.</exception>
		public static ImapSearchParameter Not(ImapSearchParameter parameter)
		{
			// Not wraps any parameter, including compound ones, which AddTo then brackets.
			if (parameter == null)
				throw new ArgumentNullException("parameter");
			return new ImapSearchParameter(ImapSearchParameterType.Not, parameter);
		}

		/// <summary>
		/// Creates a new search parameter that finds messages whose internal date (disregarding time
		/// and timezone) is within the specified date.
		/// </summary>
		/// <param name="on">The internal date of the message.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// <para>
		/// The time and timezone of the specified <paramref name="on"/> are ignored!
		/// </para>
		/// <para>
		/// The <see cref="Arrived(DateTime,DateTime)"/> overload should be used for message ranges.
		/// </para>
		/// </remarks>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="on"/> has to be greater or equal to 1. 1. 1970.</exception>
		public static ImapSearchParameter Arrived(DateTime on)
		{
			// Only the year is checked; the time part stays in the stored value, but Format writes
			// only day, month and year.
			if (on.Year < 1970)
				throw Messages.CreateArgumentOutOfRangeException("on", on, "Argument is out of range of valid values.");
			return CreateLeaf("ON", on);
		}

		/// <summary>
		/// Creates a new search parameter that finds messages whose internal date (disregarding time
		/// and timezone) is within the specified date range.
		/// </summary>
		/// <param name="since">The lower bound for the internal date of the message being searched.</param>
		/// <param name="before">The upper bound for the internal date of the message being searched.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The time and timezone of the specified <paramref name="since"/> and <paramref name="before"/> are ignored!
		/// </remarks>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <para><paramref name="since"/> has to be greater or equal to 1. 1. 1970 or <see cref="DateTime.MinValue"/>.</para>
		/// <para>- or -</para>
		/// <para><paramref name="before"/> has to be greater or equal to 1. 1. 1970.</para>
		/// </exception>
		/// <exception cref="ArgumentException"><paramref name="since"/> is greater than <paramref name="before"/>.</exception>
		public static ImapSearchParameter Arrived(DateTime since, DateTime before)
		{
			// Both bounds are truncated to midnight first, so the ordering and equality checks
			// compare calendar days only.
			since = since.Date;
			before = before.Date;
			if (since > before)
				throw new ArgumentException("Lower bound is greater that upper bound.", "since");
			// MinDate is exempt because it stands for no lower bound; the upper bound needs no
			// such exemption because MaxDate's year is already past 1970.
			if (since.Year < 1970 && since != MinDate)
				throw Messages.CreateArgumentOutOfRangeException("since", since, "Argument is out of range of valid values.");
			if (before.Year < 1970)
				throw Messages.CreateArgumentOutOfRangeException("before", before, "Argument is out of range of valid values.");
			// Equal days collapse to a single criterion; for example, 5 Mar 2020 to 5 Mar 2020
			// yields ON 05-Mar-2020.
			if (since == before)
				return Arrived(since);
			// Open bounds drop their keyword. 1 Mar 2020 to 10 Mar 2020 gives SINCE 01-Mar-2020
			// BEFORE 10-Mar-2020, and 1 Mar 2020 to DateTime.MaxValue gives only SINCE.
			// DateTime.MinValue to 10 Mar 2020 gives only BEFORE, and both bounds open gives ALL.
			if (since > MinDate)
			{
				if (before < MaxDate)
					return And(CreateLeaf("SINCE", since), CreateLeaf("BEFORE", before));
				return CreateLeaf("SINCE", since);
			}
			if (before < MaxDate)
				return CreateLeaf("BEFORE", before);
			return All;
		}

		/// <summary>
		/// Renders the IMAP date form with a two-digit day, the month abbreviation from the table
		/// and a four-digit year; 5 March 2020 becomes 05-Mar-2020.
		/// </summary>
		private static string Format(DateTime date)
		{
			string month = _months[date.Month - 1];
			return StringUtil.Format("{0:00}-{1}-{2:0000}", date.Day, month, date.Year);
		}

		/// <summary>
		/// Creates a new search parameter that finds messages whose RFC-2822 Date 
		/// header (disregarding time and timezone) falls within the specified date.
		/// </summary>
		/// <param name="on">The Date header of the message being searched.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The time and timezone of the specified <paramref name="on"/> are ignored!
		/// </remarks>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="on"/> has to be greater or equal to 1. 1. 1970.</exception>
		public static ImapSearchParameter Sent(DateTime on)
		{
			// Same rule as Arrived(DateTime), applied to the Date header through SENTON.
			if (on.Year < 1970)
				throw Messages.CreateArgumentOutOfRangeException("on", on, "Argument is out of range of valid values.");
			return CreateLeaf("SENTON", on);
		}

		/// <summary>
		/// Creates a new search parameter that finds messages whose RFC-2822 Date 
		/// header (disregarding time and timezone) falls within the specified date range.
		/// </summary>
		/// <param name="since">The lower bound of the Date header of the message being searched.</param>
		/// <param name="before">The upper bound of the Date header of the message being searched.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The time and timezone of the specified <paramref name="since"/> and <paramref name="before"/> are ignored!
		/// </remarks>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <para><paramref name="since"/> has to be greater or equal to 1. 1. 1970 or <see cref="DateTime.MinValue"/>.</para>
		/// <para>- or -</para>
		/// <para><paramref name="before"/> has to be greater or equal to 1. 1. 1970 or <see cref="DateTime.MaxValue"/>.</para>
		/// </exception>
		/// <exception cref="ArgumentException"><paramref name="since"/> is greater than <paramref name="before"/>.</exception>
		public static ImapSearchParameter Sent(DateTime since, DateTime before)
		{
			// Mirrors Arrived(since, before) with SENTON, SENTSINCE and SENTBEFORE, including
			// MinDate and MaxDate as open bounds.
			since = since.Date;
			before = before.Date;
			if (since > before)
				throw new ArgumentException("Lower bound is greater that upper bound.", "since");
			if (since.Year < 1970 && since != MinDate)
				throw Messages.CreateArgumentOutOfRangeException("since", since, "Argument is out of range of valid values.");
			if (before.Year < 1970)
				throw Messages.CreateArgumentOutOfRangeException("before", before, "Argument is out of range of valid values.");
			if (since == before)
				return Sent(since);
			if (since > MinDate)
			{
				if (before < MaxDate)
					return And(CreateLeaf("SENTSINCE", since), CreateLeaf("SENTBEFORE", before));
				return CreateLeaf("SENTSINCE", since);
			}
			if (before < MaxDate)
				return CreateLeaf("SENTBEFORE", before);
			return All;
		}

		/// <summary>
		/// Creates a new search parameter that finds messages whose RFC-2822 size 
		/// is within the specified range. 
		/// </summary>
		/// <param name="min">The lower bound of the message size to search.</param>
		/// <param name="max">The upper bound of the message size to search.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// To search for messages with the exact size, use <paramref name="min"/>
		/// and <paramref name="max"/> equal to the desired size.
		/// </remarks>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="min"/> or <paramref name="max"/> is less than zero.</exception>
		/// <exception cref="ArgumentException"><paramref name="min"/> is greater than <paramref name="max"/>.</exception>
		public static ImapSearchParameter Size(long min, long max)
		{
			// Negative sizes are rejected before the bounds are adjusted.
			if (min < 0)
				throw Messages.CreateArgumentOutOfRangeException("min", min, "Argument is out of range of valid values.");
			if (max < 0)
				throw Messages.CreateArgumentOutOfRangeException("max", max, "Argument is out of range of valid values.");
			if (min > max)
				throw new ArgumentException("Lower bound is greater that upper bound.", "min");
			// LARGER and SMALLER are strict comparisons, so the inclusive range is widened by one
			// on each side; for example, Size(100, 200) becomes LARGER 99 SMALLER 201. A max of
			// Int64.MaxValue is left alone so it cannot overflow and still marks an open upper
			// bound.
			min--;
			if( max < Int64.MaxValue)
				max++;
			// After widening, a min of 0 or below adds no LARGER key: Size(0, 50) yields only
			// SMALLER 51, and Size(0, Int64.MaxValue) yields ALL.
			if (min > 0)
			{
				if (max < Int64.MaxValue)
					return And(CreateLeaf("LARGER", min), CreateLeaf("SMALLER", max));
				return CreateLeaf("LARGER", min);
			}
			if (max < Int64.MaxValue)
				return CreateLeaf("SMALLER", max);
			return All;
		}

		/// <summary>
		/// Creates a new search parameter that find messages that contain the specified string
		/// as a right substring in the RFC-2822 Subject field. 
		/// </summary>
		/// <param name="queryTerm">Search term.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The value of subject is case-insensitive.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="queryTerm"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="queryTerm"/> is a zero-length string.</exception>
		public static ImapSearchParameter Subject(string queryTerm)
		{
			// Null and empty terms are rejected; the term is stored as given.
			if (queryTerm == null)
				throw new ArgumentNullException("queryTerm");
			if (queryTerm.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "queryTerm");
			return CreateLeaf("SUBJECT", queryTerm);
		}

		/// <summary>
		/// Creates a new search parameter that find messages that contain the specified string
		/// as a right substring in the text of the message, either in the header or in the body. 
		/// </summary>
		/// <param name="queryTerm">Search term.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The value of subject is case-insensitive.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="queryTerm"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="queryTerm"/> is a zero-length string.</exception>
		public static ImapSearchParameter FullText(string queryTerm)
		{
			if (queryTerm == null)
				throw new ArgumentNullException("queryTerm");
			if (queryTerm.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "queryTerm");
			// TEXT covers header and body alike, unlike the BODY leaf below, which covers the body
			// alone.
			return CreateLeaf("TEXT", queryTerm);
		}

		/// <summary>
		/// Creates a new search parameter that find messages that contain the specified string
		/// as a right substring in the body of the message. 
		/// </summary>
		/// <param name="queryTerm">Search term.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The value of subject is case-insensitive.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="queryTerm"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="queryTerm"/> is a zero-length string.</exception>
		public static ImapSearchParameter Body(string queryTerm)
		{
			if (queryTerm == null)
				throw new ArgumentNullException("queryTerm");
			if (queryTerm.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "queryTerm");
			return CreateLeaf("BODY", queryTerm);
		}

		/// <summary>
		/// Creates a new search parameter that find messages that contain the specified string
		/// as a right substring in the specified field of the RFC-2822 header. 
		/// </summary>
		/// <param name="headerName">The name of the field.</param>
		/// <param name="queryTerm">Search term.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// <para>
		/// An empty value of <paramref name="headerName"/> works like <see cref="FullText"/> method.
		/// </para>
		/// <para>
		/// The value of subject is case-insensitive.
		/// </para>
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="queryTerm"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="queryTerm"/> is a zero-length string.</exception>
		public static ImapSearchParameter Header(string headerName, string queryTerm)
		{
			// A null field name is treated as empty rather than rejected.
			if (headerName == null)
				headerName = "";
			if (queryTerm == null)
				throw new ArgumentNullException("queryTerm");
			if (queryTerm.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "queryTerm");
			// Field names are limited to ASCII letters, digits and hyphens: X-Mailer passes, while
			// a name with a colon or a space throws.
			for (int i = 0; i < headerName.Length; i++)
			{
				char c = headerName[i];
				if (('a' <= c && c <= 'z') || ('A' <= c && c <= 'Z') || ('0' <= c && c <= '9') || c == '-')
					continue;
				throw new ArgumentException("Header name is invalid.", "headerName");
			}
			// The leaf carries two arguments, which is why Value returns them as a pair.
			return CreateLeaf("HEADER", headerName, queryTerm);
		}

		/// <summary>
		/// Creates a new search parameter that find messages that contain the specified string
		/// as a right substring in the RFC-2822 From field.
		/// </summary>
		/// <param name="address">The value of the field.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The value of subject is case-insensitive.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="address"/> is a zero-length string.</exception>
		public static ImapSearchParameter From(string address)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			if (address.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "address");
			// Kept as a FROM leaf so that AddTo can turn it into HEADER FROM when header address
			// search is requested; To, CC and Bcc work the same way.
			return CreateLeaf("FROM", address);
		}

		/// <summary>
		/// Creates a new search parameter that find messages that contain the specified string
		/// as a right substring in the RFC-2822 To field.
		/// </summary>
		/// <param name="address">The value of the field.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The value of subject is case-insensitive.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="address"/> is a zero-length string.</exception>
		public static ImapSearchParameter To(string address)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			if (address.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "address");
			return CreateLeaf("TO", address);
		}

		/// <summary>
		/// Creates a new search parameter that find messages that contain the specified string
		/// as a right substring in the RFC-2822 CC field.
		/// </summary>
		/// <param name="address">The value of the field.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The value of subject is case-insensitive.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="address"/> is a zero-length string.</exception>
		public static ImapSearchParameter CC(string address)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			if (address.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "address");
			return CreateLeaf("CC", address);
		}

		/// <summary>
		/// Creates a new search parameter that find messages that contain the specified string
		/// as a right substring in the RFC-2822 BCC field.
		/// </summary>
		/// <param name="address">The value of the field.</param>
		/// <returns>A new search parameter.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="address"/> is a zero-length string.</exception>
		public static ImapSearchParameter Bcc(string address)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			if (address.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "address");
			return CreateLeaf("BCC", address);
		}

		/// <summary>
		/// Creates a new search parameter that finds messages with the keyword flag set.
		/// </summary>
		/// <param name="keyword">The keyword.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The value of keyword is case insensitive.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="keyword"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="keyword"/> is a zero-length string.</exception>
		public static ImapSearchParameter Keyword(string keyword)
		{
			if (keyword == null)
				throw new ArgumentNullException("keyword");
			if (keyword.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "keyword");
			ImapTools.CheckKeywords(new string[] { keyword });
			return CreateLeaf("KEYWORD", keyword);
		}

		/// <summary>
		/// Creates a new search parameter that finds messages with the keyword flag
		/// not set ("old messages").
		/// </summary>
		/// <param name="keyword">The keyword.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The value of keyword is case insensitive.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="keyword"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="keyword"/> is a zero-length string.</exception>
		public static ImapSearchParameter NotKeyword(string keyword)
		{
			if (keyword == null)
				throw new ArgumentNullException("keyword");
			if (keyword.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "keyword");
			ImapTools.CheckKeywords(new string[] { keyword });
			return CreateLeaf("UNKEYWORD", keyword);
		}

		/// <summary>
		/// Creates a new search parameter that finds messages within the specified message set.
		/// </summary>
		/// <param name="messageSet">The message set to search.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// Use the <see cref="ImapMessageCollection.MessageNumbers"/> or the
		/// <see cref="ImapMessageCollection.UniqueIds"/> properties to get
		/// the source message set. 
		/// </remarks>
		/// <example include-file="../ExamplesCS.xml" path="IMAP/Docs.Search/Example[@name='Docs.Search.FullThreading']/*"></example>
		/// <exception cref="ArgumentNullException"><paramref name="messageSet"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="messageSet"/> is empty set.</exception>
		public static ImapSearchParameter MessageSet(ImapMessageSet messageSet)
		{
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");
			if (messageSet.Count == 0)
				throw new ArgumentException("Message set cannot be empty.", "messageSet");
			// Unique-ID sets get the UID keyword; a sequence-number set becomes a keyword-less
			// leaf whose sequence text stands alone in the command.
			if (messageSet.IsUniqueIdSet)
				return CreateLeaf("UID", messageSet);
			return CreateLeaf(messageSet);
		}

		/// <summary>
		/// Creates a new search parameter that find messages that do not contain the specified string
		/// as a right substring in the RFC-2822 From field.
		/// </summary>
		/// <param name="address">The value of the field.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The value of subject is case-insensitive.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="address"/> is a zero-length string.</exception>
		public static ImapSearchParameter NotFrom(string address)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			if (address.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "address");
			// Not over a two-token leaf, so AddTo emits NOT (FROM address), or NOT (HEADER FROM
			// address) when header address search is on.
			return Not(CreateLeaf("FROM", address));
		}

		/// <summary>
		/// Creates a new search parameter that find messages that do not contain the specified string
		/// as a right substring in the RFC-2822 To field.
		/// </summary>
		/// <param name="address">The value of the field.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The value of subject is case-insensitive.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="address"/> is a zero-length string.</exception>
		public static ImapSearchParameter NotTo(string address)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			if (address.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "address");
			return Not(CreateLeaf("TO", address));
		}

		/// <summary>
		/// Creates a new search parameter that find messages that do not contain the specified string
		/// as a right substring in the RFC-2822 CC field.
		/// </summary>
		/// <param name="address">The value of the field.</param>
		/// <returns>A new search parameter.</returns>
		/// <remarks>
		/// The value of subject is case-insensitive.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="address"/> is a zero-length string.</exception>
		public static ImapSearchParameter NotCC(string address)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			if (address.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "address");
			return Not(CreateLeaf("CC", address));
		}

		/// <summary>
		/// Creates a new search parameter that find messages that do not contain the specified string
		/// as a right substring in the RFC-2822 BCC field.
		/// </summary>
		/// <param name="address">The value of the field.</param>
		/// <returns>A new search parameter.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"></see>.</exception>
		/// <exception cref="ArgumentException"><paramref name="address"/> is a zero-length string.</exception>
		public static ImapSearchParameter NotBcc(string address)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			if (address.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "address");
			return Not(CreateLeaf("BCC", address));
		}

		/// <summary>
		/// Creates a new search parameter that finds messages that matches specified flags.
		/// </summary>
		/// <param name="flags">The criterial flags.</param>
		/// <returns>A new search parameter.</returns>
		/// <example>
		/// The following examples finds all messages that are flagged as important and deleted.
		/// </example>
		/// <example include-file="../ExamplesCS.xml" path="IMAP/Docs.Search/Example[@name='Docs.Search.FlaggedDeleted']/*"></example>
		public static ImapSearchParameter HasFlagsAllOf(ImapMessageFlags flags)
		{
			// Each requested system flag adds one keyword leaf, and the leaves are joined by And.
			// No flags gives ALL and one flag gives that leaf alone. Example: Flagged combined
			// with Deleted yields DELETED FLAGGED, in the fixed order of the checks below.
			ArrayList parameters = new ArrayList();
			if ((flags & ImapMessageFlags.Answered) != 0)
				parameters.Add(CreateLeaf("ANSWERED"));
			if ((flags & ImapMessageFlags.Deleted) != 0)
				parameters.Add(CreateLeaf("DELETED"));
			if ((flags & ImapMessageFlags.Draft) != 0)
				parameters.Add(CreateLeaf("DRAFT"));
			if ((flags & ImapMessageFlags.Flagged) != 0)
				parameters.Add(CreateLeaf("FLAGGED"));
			if ((flags & ImapMessageFlags.Seen) != 0)
				parameters.Add(CreateLeaf("SEEN"));
			if ((flags & ImapMessageFlags.Recent) != 0)
				parameters.Add(CreateLeaf("RECENT"));
			if (parameters.Count == 0)
				return All;
			return And((ImapSearchParameter[])parameters.ToArray(typeof(ImapSearchParameter)));
		}

		/// <summary>
		/// Creates a new search parameter that finds messages that does not contain any
		/// of the specified flags.
		/// </summary>
		/// <param name="flags">The criterial flags.</param>
		/// <returns>A new search parameter.</returns>
		/// <example include-file="../ExamplesCS.xml" path="IMAP/Docs.Search/Example[@name='Docs.Search.None']/*"></example>
		public static ImapSearchParameter HasFlagsNoneOf(ImapMessageFlags flags)
		{
			// Same shape as HasFlagsAllOf with the negative keywords; Recent maps to OLD.
			ArrayList parameters = new ArrayList();
			if ((flags & ImapMessageFlags.Answered) != 0)
				parameters.Add(CreateLeaf("UNANSWERED"));
			if ((flags & ImapMessageFlags.Deleted) != 0)
				parameters.Add(CreateLeaf("UNDELETED"));
			if ((flags & ImapMessageFlags.Draft) != 0)
				parameters.Add(CreateLeaf("UNDRAFT"));
			if ((flags & ImapMessageFlags.Flagged) != 0)
				parameters.Add(CreateLeaf("UNFLAGGED"));
			if ((flags & ImapMessageFlags.Seen) != 0)
				parameters.Add(CreateLeaf("UNSEEN"));
			if ((flags & ImapMessageFlags.Recent) != 0)
				parameters.Add(CreateLeaf("OLD"));
			if (parameters.Count == 0)
				return All;
			return And((ImapSearchParameter[])parameters.ToArray(typeof(ImapSearchParameter)));
		}

		/// <summary>
		/// Gets a search parameter that finds messages that have the Recent flag set.
		/// </summary>
		/// <example include-file="../ExamplesCS.xml" path="IMAP/Docs.Search/Example[@name='Docs.Search.RecentDeleted']/*"></example>
		public static ImapSearchParameter Recent
		{
			// Each of these properties builds a fresh leaf on every access.
			get { return CreateLeaf("RECENT"); }
		}

		/// <summary>
		/// Gets a search parameter which finds messages marked as deleted.
		/// </summary>
		/// <example include-file="../ExamplesCS.xml" path="IMAP/Docs.Search/Example[@name='Docs.Search.Deleted']/*"></example>
		public static ImapSearchParameter Deleted
		{
			get { return CreateLeaf("DELETED"); }
		}

		/// <summary>
		/// Gets a search parameter that finds messages that have the Recent flag set but not the Seen flag.
		/// </summary>
		/// <example include-file="../ExamplesCS.xml" path="IMAP/Docs.Search/Example[@name='Docs.Search.New']/*"></example>
		public static ImapSearchParameter New
		{
			get { return CreateLeaf("NEW"); }
		}

		/// <summary>
		/// Gets a search parameter that finds messages that do not have the Recent flag set. 
		/// </summary>
		public static ImapSearchParameter NotRecent
		{
			get { return CreateLeaf("OLD"); }
		}

		/// <summary>
		/// Gets a search parameter that finds messages that do not have the Seen flag set. 
		/// </summary>
		public static ImapSearchParameter NotSeen
		{
			get { return CreateLeaf("UNSEEN"); }
		}

		/// <summary>
		/// Gets a search parameter that finds messages that do not have the Seen flag set. 
		/// </summary>
		public static ImapSearchParameter Unread
		{
			// Alias of NotSeen, giving UNSEEN.
			get { return NotSeen; }
		}

		/// <summary>
		/// Gets a search parameter that finds all messages in the mailbox. 
		/// </summary>
		public static ImapSearchParameter All
		{
			// Also returned by the range and flag factories when their bounds or flags leave
			// nothing to filter.
			get { return CreateLeaf("ALL"); }
		}
	}
}
