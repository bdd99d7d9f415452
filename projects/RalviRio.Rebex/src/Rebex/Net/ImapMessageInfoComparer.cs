/*
 * Orders ImapMessageInfo objects by one chosen field, for sorting the message collection.
 * Descending order is obtained by swapping the two arguments before comparing, so both orders
 * share the same field logic. From and To compare the string form of their address collections.
 * Dates compare their universal time, so different time zones order correctly. Sequence numbers
 * compare numerically.
 */
using System;
using System.Collections;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Net
{
	/// <summary>
	/// Comparer for <see cref="ImapMessageInfo"/> type. The comparer is used
	/// for <see cref="ImapMessageInfoCollection"/> sorting.
	/// </summary>
	/// <seealso cref="ImapMessageInfo"/>
	/// <seealso cref="ImapMessageInfoCollection"/>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ImapMessageInfoComparer : IComparer
	{
		private readonly ImapMessageInfoComparerType _comparerType;
		private readonly SortingOrder _sortOrder;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImapMessageInfoComparer"/> class
		/// with <see cref="ImapMessageInfoComparerType.SequenceNumber"/> type.
		/// </summary>
		/// <seealso cref="ImapMessageInfoComparerType.SequenceNumber"/>
		/// <seealso cref="ImapMessageInfoComparerType"/>
		public ImapMessageInfoComparer()
			: this(ImapMessageInfoComparerType.SequenceNumber)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImapMessageInfoComparer"/> class
		/// with specific comparison type and ascending sort order.
		/// </summary>
		/// <param name="comparerType">Comparison type.</param>
		/// <seealso cref="ImapMessageInfoComparerType"/>
		public ImapMessageInfoComparer(ImapMessageInfoComparerType comparerType)
			: this(comparerType, SortingOrder.Ascending)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImapMessageInfoComparer"/> class
		/// with specific comparison type and sort order.
		/// </summary>
		/// <param name="comparerType">Comparison type.</param>
		/// <param name="sortOrder">Sorting order.</param>
		/// <seealso cref="ImapMessageInfoComparerType"/>
		public ImapMessageInfoComparer(ImapMessageInfoComparerType comparerType, SortingOrder sortOrder)
		{
			_comparerType = comparerType;
			_sortOrder = sortOrder;
		}

		/// <summary>
		/// Compares two <see cref="ImapMessageInfo"/> type objects based
		/// on <see cref="ImapMessageInfoComparerType"/> type.
		/// </summary>
		/// <param name="x">The first <see cref="ImapMessageInfo"/>
		/// type object to compare.</param>
		/// <param name="y">The second <see cref="ImapMessageInfo"/>
		/// type object to compare.</param>
		/// <returns>Value that indicates result of compare where the
		/// integer values mean:
		/// <table>
		/// <item><term>&lt;0</term><description>x is less than y</description></item>
		/// <item><term>0</term><description>x is equal to y</description></item>
		/// <item><term>&gt;0</term><description>x is greater than y</description></item>
		/// </table>
		/// </returns>
		/// <exception cref="ArgumentException">x and/or y is not <see cref="ImapMessageInfo"/>.</exception>
		public int Compare(object x, object y)
		{
			ImapMessageInfo mx, my;

			// swaps arguments according with required sort order
			switch (_sortOrder)
			{
				case SortingOrder.Ascending:
					mx = x as ImapMessageInfo;
					my = y as ImapMessageInfo;
					break;

				case SortingOrder.Descending:
					mx = y as ImapMessageInfo;
					my = x as ImapMessageInfo;
					break;

				default:
					// Any sort order value other than the two handled ones is rejected only when
					// Compare runs, not at construction.
					throw new InvalidOperationException(string.Format("Unsupported SortOrder type '{0}'.", _sortOrder));
			}

			if (mx == null)
				throw new ArgumentException("x is null or not an ImapMessageInfo object.");

			if (my == null)
				throw new ArgumentException("y is null or not an ImapMessageInfo object.");

			switch (_comparerType)
			{
				case ImapMessageInfoComparerType.From:
					// Address lists compare as whole strings, so the first address dominates the
					// order; string CompareTo uses the current culture's rules.
					return mx.From.ToString().CompareTo(my.From.ToString());

				case ImapMessageInfoComparerType.OriginationDate:
                    return mx.Date.UniversalTime.CompareTo(my.Date.UniversalTime);

				case ImapMessageInfoComparerType.SequenceNumber:
					return mx.SequenceNumber.CompareTo(my.SequenceNumber);

				case ImapMessageInfoComparerType.ReceivedDate:
                    return mx.ReceivedDate.UniversalTime.CompareTo(my.ReceivedDate.UniversalTime);

				case ImapMessageInfoComparerType.Subject:
					return mx.Subject.CompareTo(my.Subject);

				case ImapMessageInfoComparerType.To:
					return mx.To.ToString().CompareTo(my.To.ToString());

				default:
					// Comparer types outside the handled set fail when Compare runs.
					throw new InvalidOperationException(string.Format("Unsupported ImapMessageInfo comparison type '{0}'.", _comparerType));
			}
		}
	}
}
