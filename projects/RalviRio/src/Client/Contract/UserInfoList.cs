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
        return FindByUserName(userName) != null;
    }

    /// <summary>
    /// The user of that name (ignoring case); null if none.
    /// </summary>
    public UserInfo FindByUserName(string userName)
    {
        return Find(u => string.Equals(u.UserName, userName, System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The users by each value mapped to them under that kind ("SMTP": addresses, "POP3": mailbox names), values compared
    /// ignoring case; a value mapped to several users lists them all.
    /// </summary>
    public Dictionary<string, UserInfo[]> BuildMappingDictionary(string kind)
    {
        var lists = new Dictionary<string, List<UserInfo>>(System.StringComparer.OrdinalIgnoreCase);
        foreach (UserInfo user in this)
        {
            if (user.Mappings == null || !user.Mappings.TryGetValue(kind, out string[] values) || values == null)
            {
                continue;
            }
            foreach (string value in values)
            {
                if (!lists.TryGetValue(value, out List<UserInfo> users))
                {
                    lists[value] = users = new List<UserInfo>();
                }
                if (!users.Contains(user))
                {
                    users.Add(user);
                }
            }
        }
        var result = new Dictionary<string, UserInfo[]>(System.StringComparer.OrdinalIgnoreCase);
        foreach (var pair in lists)
        {
            result[pair.Key] = pair.Value.ToArray();
        }
        return result;
    }
}
