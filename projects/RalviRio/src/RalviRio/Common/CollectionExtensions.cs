using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Small questions about collections.
/// </summary>
internal static class CollectionExtensions
{
	/// <summary>
	/// Whether the collection is there and holds at least one item.
	/// </summary>
	public static bool Anything<T>(this IEnumerable<T> items)
	{
		return items != null && items.Any();
	}
}
