using System;
using System.Linq;

/// <summary>
/// Tests of flag enums and of values against lists.
/// </summary>
internal static class FlagsHelper
{
    /// <summary>
    /// Whether all bits of the flag are set in the value.
    /// </summary>
    public static bool IsSet<T>(T value, T flag) where T : struct, Enum
    {
        long flagBits = Convert.ToInt64(flag);
        return (Convert.ToInt64(value) & flagBits) == flagBits;
    }

    /// <summary>
    /// Whether the value is one of the values listed.
    /// </summary>
    public static bool In<T>(this T value, params T[] values)
    {
        return values.Contains(value);
    }
}
