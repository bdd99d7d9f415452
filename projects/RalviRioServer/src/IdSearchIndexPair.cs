/*
 * Immutable pair of an identifier and a search index identifier with value equality, suited to use
 * as a key in hashed collections.
 */
using System;
using System.Collections.Generic;

internal sealed class IdSearchIndexPair<TId, TSearchIndexId>
{
	private readonly TId _id;

	private readonly TSearchIndexId _searchIndexId;

	public TId ID => _id;

	public TSearchIndexId SearchIndexID => _searchIndexId;

	public IdSearchIndexPair(TId ID, TSearchIndexId SearchIndexID)
	{
		_id = ID;
		_searchIndexId = SearchIndexID;
	}

	/// <summary>
	/// This != compares references, so the same instance is equal at once. Otherwise both
	/// components must match under their default comparers, and null or another type is unequal.
	/// </summary>
	public override bool Equals(object value)
	{
		IdSearchIndexPair<TId, TSearchIndexId> other = value as IdSearchIndexPair<TId, TSearchIndexId>;
		if (this != other)
		{
			if (other != null && EqualityComparer<TId>.Default.Equals(_id, other._id))
			{
				return EqualityComparer<TSearchIndexId>.Default.Equals(_searchIndexId, other._searchIndexId);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Combines both component hashes with a fixed seed and multiplier, so pairs that are equal
	/// under Equals hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		return (unchecked(1463684248 * -1521134295) + EqualityComparer<TId>.Default.GetHashCode(_id)) * -1521134295 + EqualityComparer<TSearchIndexId>.Default.GetHashCode(_searchIndexId);
	}

	public override string ToString()
	{
		return string.Format(null, "{{ ID = {0}, SearchIndexID = {1} }}", new object[2]
		{
			_id?.ToString(),
			_searchIndexId?.ToString()
		});
	}
}
