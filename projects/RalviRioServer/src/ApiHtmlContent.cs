/*
 * Defers HTML output to a writer callback, so content is produced only when written or converted
 * to a string, and offers helpers that write values either raw or through HtmlHelper.Encode,
 * skipping nulls.
 */
using System.IO;
using System.Web;

internal sealed class HtmlActionContent : IHtmlString
{
	public HtmlActionContent(System.Action<TextWriter> action)
	{
		if (action == null)
		{
			throw new System.ArgumentNullException("action");
		}
		_action = action;
	}

	public string ToHtmlString()
	{
		return ToString();
	}

	public override string ToString()
	{
		// The action runs anew on each call, so repeated ToString calls repeat all of its work.
		using (var writer = new StringWriter())
		{
			_action(writer);
			return writer.ToString();
		}
	}

	public void WriteTo(TextWriter writer)
	{
		_action(writer);
	}

	private System.Action<TextWriter> _action;
}

internal class WriteHelper
{
	public static void WriteLiteralTo(TextWriter writer, object value)
	{
		if (value == null)
		{
			return;
		}
		writer.Write(value);
	}

	public static void WriteTo(TextWriter writer, object value)
	{
		if (value == null)
		{
			return;
		}
		writer.Write(HtmlHelper.Encode(value));
	}
}
