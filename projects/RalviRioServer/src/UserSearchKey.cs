/*
 * Immutable key made of a user name and a search name with value equality, for use in hashed
 * collections. The lower-case properties only expose the two fields.
 */
using System;
using System.Collections.Generic;

internal sealed class UserSearchKey<TUserName, TSearchName>
{
	private readonly TUserName _userName;

	private readonly TSearchName _searchName;

	public TUserName userName => _userName;

	public TSearchName searchName => _searchName;

	public UserSearchKey(TUserName userName, TSearchName searchName)
	{
		_userName = userName;
		_searchName = searchName;
	}

	/// <summary>
	/// Identical references are equal at once, since != is not overloaded here. Otherwise both
	/// parts must match under their default comparers, and null or another type is unequal.
	/// </summary>
	public override bool Equals(object value)
	{
		UserSearchKey<TUserName, TSearchName> other = value as UserSearchKey<TUserName, TSearchName>;
		if (this != other)
		{
			if (other != null && EqualityComparer<TUserName>.Default.Equals(_userName, other._userName))
			{
				return EqualityComparer<TSearchName>.Default.Equals(_searchName, other._searchName);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Mixes both part hashes with a fixed seed and multiplier, keeping hash codes consistent with
	/// Equals.
	/// </summary>
	public override int GetHashCode()
	{
		return (unchecked(-802991211 * -1521134295) + EqualityComparer<TUserName>.Default.GetHashCode(_userName)) * -1521134295 + EqualityComparer<TSearchName>.Default.GetHashCode(_searchName);
	}

	public override string ToString()
	{
		return string.Format(null, "{{ userName = {0}, searchName = {1} }}", new object[2]
		{
			_userName?.ToString(),
			_searchName?.ToString()
		});
	}
}
