/*
 * Process-wide lookup from a lower-case, dot-prefixed extension to a text extractor. Text and HTML
 * filters are shared instances, while PDF gets a new instance per call because it carries
 * per-extraction settings. Any other extension is resolved to a system IFilter once and cached,
 * including a null result, so a missing filter is not searched for again.
 */
using System;
using System.Collections.Generic;

internal sealed class DocumentFilterRegistry
{
	public static readonly DocumentFilterRegistry Global = new DocumentFilterRegistry();
	private readonly Dictionary<string, DocumentFilter> dict = new Dictionary<string, DocumentFilter>();
	private readonly Dictionary<string, Func<DocumentFilter>> factoryDict = new Dictionary<string, Func<DocumentFilter>>();

	private DocumentFilterRegistry()
	{
		dict[".txt"] = new PlainTextDocumentFilter(".txt");
		dict[".htm"] = new HtmlDocumentFilter(".htm");
		dict[".html"] = new HtmlDocumentFilter(".html");

		factoryDict[".pdf"] = () => new PdfDocumentFilter(".pdf");
	}

	public DocumentFilter GetFilter(string extension)
	{
		if (extension == null)
		{
			throw new ArgumentNullException("extension");
		}
		if (extension.Length == 0 || extension[0] != '.' || extension.ToLowerInvariant() != extension)
		{
			throw new ArgumentOutOfRangeException("extension");
		}

		// The lock keeps the check-then-fill of the cache consistent when several threads ask at
		// once.
		lock (this)
		{
			DocumentFilter filter;

			if (dict.TryGetValue(extension, out filter))
			{
				return filter;
			}

			if (factoryDict.TryGetValue(extension, out var factory))
			{
				return factory();
			}

			filter = WindowsIFilterDocumentFilter.Create(extension);
			dict[extension] = filter;
			return filter;
		}
	}
}
