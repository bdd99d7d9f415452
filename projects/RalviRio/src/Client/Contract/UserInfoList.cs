using RalviRio.Common.Types;
using System.Collections.Generic;

/// <summary>
/// A list of UserInfo as the server returns it.
/// </summary>
public class UserInfoList : List<UserInfo>
{
}
