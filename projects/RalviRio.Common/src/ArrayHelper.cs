using System;
using System.Collections.Generic;

/// <summary>
/// Searches in arrays.
/// </summary>
public static class ArrayHelper
{
	public static int IndexOf<T>(T[] array, T value)
	{
		return Array.IndexOf(array, value);
	}

	/// <summary>
	/// True where the array begins with the elements of prefix (compared by comparer, or by default where it is null).
	/// </summary>
	public static bool StartsWith<T>(T[] array, T[] prefix, IEqualityComparer<T> comparer)
	{
		if (array == null || prefix == null || array.Length < prefix.Length)
			return false;
		comparer = comparer ?? EqualityComparer<T>.Default;
		for (int i = 0; i < prefix.Length; i++)
		{
			if (!comparer.Equals(array[i], prefix[i]))
				return false;
		}
		return true;
	}
}
