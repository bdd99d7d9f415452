/*
 * Immutable two-value pair with value equality and a readable ToString, suited to use as a
 * composite key.
 */
using System;
using System.Collections.Generic;

internal sealed class ValuePair<TFirst, TSecond>
{
	private readonly TFirst _first;

	private readonly TSecond _second;

	public TFirst First => _first;

	public TSecond Second => _second;

	public ValuePair(TFirst first, TSecond second)
	{
		_first = first;
		_second = second;
	}

	/// <summary>
	/// Reference equality short-circuits. Otherwise the first values and the second values must
	/// each match under the default comparers.
	/// </summary>
	public override bool Equals(object value)
	{
		ValuePair<TFirst, TSecond> other = value as ValuePair<TFirst, TSecond>;
		if (this != other)
		{
			if (other != null && EqualityComparer<TFirst>.Default.Equals(_first, other._first))
			{
				return EqualityComparer<TSecond>.Default.Equals(_second, other._second);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Mixes both values' hashes with a fixed seed and multiplier, consistent with Equals.
	/// </summary>
	public override int GetHashCode()
	{
		return (unchecked(-75616895 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(_first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(_second);
	}

	/// <summary>
	/// Null values print as empty text through the null-conditional calls.
	/// </summary>
	public override string ToString()
	{
		return string.Format(null, "{{ f = {0}, s = {1} }}", new object[2]
		{
			_first?.ToString(),
			_second?.ToString()
		});
	}
}
