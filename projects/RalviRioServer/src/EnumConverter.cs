using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

/// <summary>
/// Writes an enum value as the name its member's XmlValue (or SerializedName) attribute gives it, else the member's
/// name, and reads it back: for JSON (as a JsonConverter) and for the management API's arguments and results.
/// </summary>
internal sealed class EnumConverter : JsonConverter
{
	public static string ToName(Enum value)
	{
		FieldInfo field = value.GetType().GetField(value.ToString());
		if (field == null)
			return value.ToString();
		return field.GetCustomAttribute<XmlValueAttribute>()?.Value ?? field.GetCustomAttribute<SerializedNameAttribute>()?.Value ?? field.Name;
	}

	public static T ToValue<T>(string name) where T : struct
	{
		return (T)ToValue(typeof(T), name);
	}

	static object ToValue(Type enumType, string name)
	{
		foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
		{
			object value = field.GetValue(null);
			if (string.Equals(ToName((Enum)value), name, StringComparison.Ordinal))
				return value;
		}
		throw new ArgumentOutOfRangeException(nameof(name), name, "Valid values are '" + string.Join("', '", Enum.GetValues(enumType).Cast<Enum>().Select(ToName)) + "'.");
	}

	public override bool CanConvert(Type objectType)
	{
		return (Nullable.GetUnderlyingType(objectType) ?? objectType).IsEnum;
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		if (value == null)
			writer.WriteNull();
		else
			writer.WriteValue(ToName((Enum)value));
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		if (reader.TokenType == JsonToken.Null)
			return null;
		return ToValue(Nullable.GetUnderlyingType(objectType) ?? objectType, (string)reader.Value);
	}
}
