/*
 * Orders Pop3MessageInfo objects for the collection's sorts by one chosen key, sequence number by
 * default, in ascending or descending order. The key and the order are fixed at construction.
 * Compare swaps its operands to reverse the order rather than negating the result.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Rebex.Net
{
	/// <summary>
	/// Compares <see cref="Pop3MessageInfo"/> objects.
	/// </summary>
	[ComVisible(false)]
	public class Pop3MessageInfoComparer : IComparer
	{
		private readonly Pop3MessageInfoComparerType _comparerType;
		private readonly SortingOrder _sortOrder;


		/// <summary>
		/// Initializes a new instance of the <see cref="Pop3MessageInfoComparer"/> class.
		/// </summary>
		public Pop3MessageInfoComparer() :
				this(Pop3MessageInfoComparerType.SequenceNumber)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Pop3MessageInfoComparer"/> class.
		/// </summary>
		/// <param name="comparerType">Type of the comparer.</param>
		public Pop3MessageInfoComparer(Pop3MessageInfoComparerType comparerType) :
				this(comparerType, SortingOrder.Ascending)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Pop3MessageInfoComparer"/> class.
		/// </summary>
		/// <param name="comparerType">Type of the comparer.</param>
		/// <param name="sortOrder">The order of sorting.</param>
		public Pop3MessageInfoComparer(Pop3MessageInfoComparerType comparerType, SortingOrder sortOrder)
		{
			_comparerType = comparerType;
			_sortOrder = sortOrder;
		}

		/// <summary>
		/// Compares two <see cref="Pop3MessageInfo"/> objects.
		/// </summary>
		/// <param name="x">The first object to compare.</param>
		/// <param name="y">The second object to compare.</param>
		/// <returns>
		/// Less than zero if <i>x</i> is less than <i>y</i>.
		/// Zero if <i>x</i> equals to <i>y</i>.
		/// Greater than zero if <i>x</i> is greater than <i>y</i>.
		/// </returns>
		public int Compare(object x, object y)
		{
			// select operands according to sort order
			Pop3MessageInfo x2, y2;
			// Descending order comes from swapping the operands, so every key comparison below
			// gives reversed order without a negation. Example: numbers 2 and 5 in descending mode
			// compare 5 to 2, a positive result, so 2 sorts after 5.
			switch (_sortOrder) {
				case SortingOrder.Ascending:
					x2 = x as Pop3MessageInfo;
					y2 = y as Pop3MessageInfo;
					break;
				case SortingOrder.Descending:
					x2 = y as Pop3MessageInfo;
					y2 = x as Pop3MessageInfo;
					break;
				default:
					throw new InvalidOperationException(string.Format("Unsupported SortOrder type '{0}'.", _sortOrder));
			}

			// check parameters
			if (x2 == null)
				throw new ArgumentException("x is null or not an Pop3MessageInfo object.");
			// Because of the swap above, in descending mode the checks see the arguments the other
			// way round, so an invalid y is reported as x and an invalid x as y.
			if (y2 == null)
				throw new ArgumentException("y is null or not an Pop3MessageInfo object.");

			//compare
			switch (_comparerType) {
				case Pop3MessageInfoComparerType.From:
					// Address lists compare by their string form with String.CompareTo, not
					// address by address.
					return x2.From.ToString().CompareTo(y2.From.ToString());
				case Pop3MessageInfoComparerType.OriginationDate:
					// Dates compare in universal time, so the same moment stamped in different
					// time zones sorts as equal.
					return x2.Date.UniversalTime.CompareTo(y2.Date.UniversalTime);
				case Pop3MessageInfoComparerType.SequenceNumber:
					return x2.SequenceNumber.CompareTo(y2.SequenceNumber);
				case Pop3MessageInfoComparerType.Subject:
					// String.CompareTo is culture-sensitive, so the resulting order depends on the
					// current culture.
					return x2.Subject.CompareTo(y2.Subject);
				case Pop3MessageInfoComparerType.To:
					return x2.To.ToString().CompareTo(y2.To.ToString());
				default:
					throw new InvalidOperationException(
							string.Format("Unsupported Pop3MessageInfo comparison type '{0}'.", _comparerType));
			}
		}
	}
}
