using RalviRio.Common.Types;
using System.Collections.Generic;

/// <summary>
/// A list of ProfileInfo as the server returns it.
/// </summary>
public class ProfileList : List<ProfileInfo>
{
}
