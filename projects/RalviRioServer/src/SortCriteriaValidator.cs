using System;
using RalviRio.Common.Types;

/// <summary>
///   The sort order of a cached search result as the API and the web access send it: a field and a direction,
///   "d-desc" (date, the default), "f-asc" (sender or recipient), "s-asc" (subject), each "-asc" or "-desc".
///   Sender/recipient and subject compare without case, equal ones by date, as the client's list sorts them.
/// </summary>
internal static class SortCriteriaValidator
{
	public static string DefaultSort()
	{
		return "d-desc";
	}

	public static bool IsValid(string sortCriteria)
	{
		string field;
		bool descending;
		return TryParse(sortCriteria, out field, out descending);
	}

	public static Comparison<SearchResultItem> GetSearchResultComparison(string sortCriteria)
	{
		string field;
		bool descending;
		if (!TryParse(sortCriteria, out field, out descending))
		{
			throw new ArgumentOutOfRangeException("sortCriteria");
		}

		Comparison<SearchResultItem> comparison;
		switch (field)
		{
			case "f":
				comparison = (x, y) => ThenByDate(string.Compare(x.FromOrTo, y.FromOrTo, StringComparison.CurrentCultureIgnoreCase), x, y);
				break;
			case "s":
				comparison = (x, y) => ThenByDate(string.Compare(x.Subject, y.Subject, StringComparison.CurrentCultureIgnoreCase), x, y);
				break;
			default:
				comparison = (x, y) => x.Date.CompareTo(y.Date);
				break;
		}

		if (descending)
		{
			return (x, y) => comparison(y, x);
		}
		return comparison;
	}

	private static int ThenByDate(int diff, SearchResultItem x, SearchResultItem y)
	{
		return diff != 0 ? diff : x.Date.CompareTo(y.Date);
	}

	private static bool TryParse(string sortCriteria, out string field, out bool descending)
	{
		field = null;
		descending = false;
		if (sortCriteria == null)
		{
			return false;
		}
		string[] parts = sortCriteria.Split('-');
		if (parts.Length != 2 || (parts[0] != "d" && parts[0] != "f" && parts[0] != "s") || (parts[1] != "asc" && parts[1] != "desc"))
		{
			return false;
		}
		field = parts[0];
		descending = parts[1] == "desc";
		return true;
	}
}
