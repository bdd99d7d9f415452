/// <summary>
/// Turns a user list filter into display text. A null list counts as zero users. When users are
/// excluded, zero users means all users, one names that user and more give a count. Otherwise one
/// names that user and any other count, zero included, gives a count.
/// </summary>
internal static class ProfileUsersFormatter
{
	public static string FormatUsers(IUserListFilter pu)
	{
		int userCount = ((pu.UserList != null) ? pu.UserList.Count : 0);
		if (pu.UserListExclude)
		{
			switch (userCount)
			{
			case 0:
				return ConnectorResources.ProfileUsersAll;
			case 1:
				return ConnectorResources.ProfileUsersExcludedOne(pu.UserList[0]);
			default:
				return ConnectorResources.ProfileUsersExcluded(userCount);
			}
		}
		switch (userCount)
		{
		case 1:
			return ConnectorResources.ProfileUsersIncludedOne(pu.UserList[0]);
		default:
			return ConnectorResources.ProfileUsersIncluded(userCount);
		}
	}
}
