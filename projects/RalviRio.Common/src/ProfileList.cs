/*
 * The stored profiles (ProfileList), in name order.
 */
using System.Collections.Generic;

public sealed class ProfileList : List<ProfileInfo>
{
	/// <summary>
	/// The profile with that ID, or null.
	/// </summary>
	public ProfileInfo FindByProfileID(long? profileID)
	{
		return Find(p => p.ProfileID == profileID);
	}

	/// <summary>
	/// The profile with that name, or null.
	/// </summary>
	public ProfileInfo FindByName(string name)
	{
		return Find(p => p.Name == name);
	}

	/// <summary>
	/// The profile with that ID; if there is none, null or (throwIfNotFound) an exception.
	/// </summary>
	public ProfileInfo FindByProfileID(long? profileID, bool throwIfNotFound)
	{
		return FindByProfileID(profileID) ?? (throwIfNotFound ? throw new System.ApplicationException("Profile not found.") : (ProfileInfo)null);
	}

	/// <summary>
	/// The profile with that name; if there is none, null or (throwIfNotFound) an exception.
	/// </summary>
	public ProfileInfo FindByName(string name, bool throwIfNotFound)
	{
		return FindByName(name) ?? (throwIfNotFound ? throw new System.ApplicationException("Profile not found.") : (ProfileInfo)null);
	}

	/// <summary>
	/// Whether the list holds the profile in that version (a profile changed since has another version).
	/// </summary>
	public bool Contains(long profileID, long version)
	{
		return Exists(p => p.ProfileID == profileID && p.Version == version);
	}
}
