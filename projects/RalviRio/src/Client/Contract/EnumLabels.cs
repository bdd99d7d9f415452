using System;
using System.Reflection;

/// <summary>
/// The names of contract values: an enum member's ApiName, or its own name where it has none.
/// </summary>
internal static class EnumLabels
{
    public static string ToName<T>(T value) where T : struct, Enum
    {
        string name = value.ToString();
        FieldInfo field = typeof(T).GetField(name, BindingFlags.Public | BindingFlags.Static);
        ApiNameAttribute apiName = field?.GetCustomAttribute<ApiNameAttribute>();
        return apiName?.Name ?? name;
    }
}
