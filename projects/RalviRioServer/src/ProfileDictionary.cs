/*
 * IDs and names (ProfileDict: profile ID to profile name; UserDict: user ID to user name).
 */
using System.Collections.Generic;

public sealed class ProfileDictionary : Dictionary<long, string>
{
}
