using System;

/// <summary>Thrown by HtmlSanitizer.Convert when an HTML document cannot be sanitized (e.g. nested too deeply).</summary>
internal sealed class HtmlSanitizerException : Exception
{
	public HtmlSanitizerException(string message)
		: base(message)
	{
	}
}
