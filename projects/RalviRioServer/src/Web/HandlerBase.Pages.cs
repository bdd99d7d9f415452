using System.IO;

/// <summary>
/// What the login, settings and folder tree pages ask of HandlerBase besides the built members: HandlerBase.2's
/// remembered-user-name cookie and its name for ReplacePlaceholder, and the folder tree's JSON writer.
/// </summary>
internal abstract partial class HandlerBase
{
	public const string CookieLastUserName = "MWA_LUN";

	protected static void SetTemplateValue(ref string str, string placeholder, string value) => ReplacePlaceholder(ref str, placeholder, value);

	/// <summary>
	/// Writes JSON token by token to a text writer, as the folder tree's answers are built (the caller writes the
	/// commas). Nested here: a global JsonWriter would hide Newtonsoft's in files that import it.
	/// </summary>
	protected sealed class JsonWriter
	{
		private readonly TextWriter writer;

		public JsonWriter(TextWriter writer)
		{
			this.writer = writer;
		}

		public void WriteStartArray() => writer.Write('[');

		public void WriteEndArray() => writer.Write(']');

		public void WriteStartObject() => writer.Write('{');

		public void WriteEndObject() => writer.Write('}');

		public void WriteComma() => writer.Write(',');

		public void WriteMember(string name)
		{
			WriteString(name);
			writer.Write(':');
		}

		public void WriteString(string value)
		{
			if (value == null)
			{
				writer.Write("null");
				return;
			}
			writer.Write('"');
			writer.Write(JsonHelper.JsonEncode(value));
			writer.Write('"');
		}
	}
}
