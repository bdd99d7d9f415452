using RalviRio.Common.Types;
using System;

/// <summary>
/// The name a contract value (an enum member) has in the management API.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Enum)]
public sealed class ApiNameAttribute : Attribute
{
    public ApiNameAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
