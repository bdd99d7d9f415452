using System;

/// <summary>
/// Tests on enum values and flags.
/// </summary>
public static class EnumFlags
{
	/// <summary>
	/// True where all bits of flag are set in value.
	/// </summary>
	public static bool IsSet<T>(T value, T flag) where T : struct, Enum
	{
		long f = Convert.ToInt64(flag);
		return (Convert.ToInt64(value) & f) == f;
	}

	/// <summary>
	/// True where value is one of values.
	/// </summary>
	public static bool In<T>(T value, params T[] values) where T : struct, Enum
	{
		return Array.IndexOf(values, value) >= 0;
	}
}

/// <summary>
/// Tests on collections.
/// </summary>
public static class CollectionHelper
{
	/// <summary>
	/// True where the collection is not null and holds at least one element.
	/// </summary>
	public static bool Anything<T>(System.Collections.Generic.IEnumerable<T> items)
	{
		return items != null && System.Linq.Enumerable.Any(items);
	}
}
