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
