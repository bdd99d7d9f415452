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
}
