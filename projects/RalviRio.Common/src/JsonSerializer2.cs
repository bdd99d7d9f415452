using System.IO;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// JSON text, files and streams of objects (Newtonsoft.Json).
/// </summary>
public static class JsonSerializer2
{
	public static string ToString<T>(T value)
	{
		return JsonConvert.SerializeObject(value, Formatting.Indented);
	}

	public static T FromString<T>(string json)
	{
		return JsonConvert.DeserializeObject<T>(json);
	}

	public static T ReadFromFile<T>(string fileName)
	{
		return FromString<T>(File.ReadAllText(fileName, Encoding.UTF8));
	}

	public static void WriteToFile<T>(string fileName, T value)
	{
		File.WriteAllText(fileName, ToString(value), Encoding.UTF8);
	}

	/// <summary>
	/// Writes the value's JSON (UTF-8) to the stream, which stays open.
	/// </summary>
	public static void WriteToStream<T>(Stream stream, T value)
	{
		byte[] bytes = new UTF8Encoding(false).GetBytes(ToString(value));
		stream.Write(bytes, 0, bytes.Length);
	}
}
