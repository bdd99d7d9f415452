using RalviRio.Common.Types;
using System.Collections.Generic;

/// <summary>
/// A list of UserInfo as the server returns it.
/// </summary>
public class UserInfoList : List<UserInfo>
{
    /// <summary>
    /// Whether a user of that name is in the list (names compared ignoring case).
    /// </summary>
    public bool ContainsUserName(string userName)
    {
        return Exists(u => string.Equals(u.UserName, userName, System.StringComparison.OrdinalIgnoreCase));
    }
}
