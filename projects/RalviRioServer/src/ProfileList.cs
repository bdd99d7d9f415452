/*
 * The stored profiles (ProfileList), in name order. The client's list of the same name holds its
 * ProfileInfo.
 */
using System.Collections.Generic;

public sealed class ProfileList : List<Profile2>
{
	/// <summary>
	/// The profile with that ID, or null.
	/// </summary>
	public Profile2 FindByProfileID(long? profileID)
	{
		return Find(p => p.ProfileID == profileID);
	}
}
