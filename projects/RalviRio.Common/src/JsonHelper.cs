using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// JSON text, files and streams of objects (Newtonsoft.Json), and the text encodings the web handlers put into
/// scripts, pages and query strings. (The client and some server files call it JsonSerializer2.)
/// </summary>
public static class JsonHelper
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

	public static T ReadFromStream<T>(Stream stream)
	{
		using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
		{
			return FromString<T>(reader.ReadToEnd());
		}
	}

	/// <summary>
	/// The text escaped for a JavaScript/JSON string literal in double quotes (without the quotes); null gives "".
	/// </summary>
	public static string JsonEncode(string text)
	{
		if (text == null)
			return string.Empty;
		string quoted = JsonConvert.ToString(text, '"', StringEscapeHandling.EscapeHtml);
		return quoted.Substring(1, quoted.Length - 2);
	}

	/// <summary>
	/// The text as a file name (FileNameHelper.CreateSafeFileName) for the last segment of a URL, percent-encoded.
	/// </summary>
	public static string CreateSafeFileNameUrl(string name)
	{
		return Uri.EscapeDataString(FileNameHelper.CreateSafeFileName(name));
	}

	/// <summary>
	/// Plain text as HTML: characters encoded, line breaks as &lt;br /&gt;.
	/// </summary>
	public static string ConvertPlainTextToHtml(string text)
	{
		if (text == null)
			return string.Empty;
		return WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "<br />");
	}

	/// <summary>
	/// The query string ("name=value&amp;…", without '?') of the collection, names and values URL-encoded.
	/// </summary>
	public static string BuildQueryString(NameValueCollection values)
	{
		return string.Join("&", values.AllKeys.Where(k => k != null)
			.SelectMany(k => (values.GetValues(k) ?? new string[0]).Select(v => Uri.EscapeDataString(k) + "=" + Uri.EscapeDataString(v ?? string.Empty))));
	}

	/// <summary>
	/// A copy of the entries whose names start with the prefix.
	/// </summary>
	public static NameValueCollection CloneNameValueCollection(NameValueCollection source, string prefix)
	{
		var result = new NameValueCollection();
		foreach (string key in source.AllKeys)
		{
			if (key != null && key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				foreach (string value in source.GetValues(key) ?? new string[0])
					result.Add(key, value);
			}
		}
		return result;
	}
}
