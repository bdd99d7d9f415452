using System;

internal static class CollectionUtil
{
	/// <summary>
	/// The index of value in array, -1 where it is not in it.
	/// </summary>
	public static int IndexOf<T>(T[] array, T value)
	{
		return Array.IndexOf(array, value);
	}
}
