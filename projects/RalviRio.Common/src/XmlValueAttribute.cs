using System;

/// <summary>
/// Names the value an enum member is written as in XML and API output.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public sealed class XmlValueAttribute : Attribute
{
	public XmlValueAttribute(string value)
	{
		Value = value;
	}

	public string Value { get; }
}

/// <summary>
/// The name some enums of the server give XmlValueAttribute: the value an enum member is written as.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public sealed class SerializedNameAttribute : Attribute
{
	public SerializedNameAttribute(string value)
	{
		Value = value;
	}

	public string Value { get; }
}
