/*
 * Extracts plain text from HTML. A path is opened with shared read access and its stream is passed
 * to the shared plain-text extractor; the file closes once extraction returns.
 */
using System.IO;

internal sealed class HtmlDocumentFilter : DocumentFilter, IContentExtractor
{
	public HtmlDocumentFilter(string extension)
		: base(extension)
	{
	}

	public override string InternalName
	{
		get { return "Built-in HTML Filter"; }
	}

	public override BinaryContent Extract(string path)
	{
		using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			return this.Extract(stream);
		}
	}

	public BinaryContent Extract(Stream stream)
	{
		return PlainTextExtractor.ExtractText(stream, null);
	}
}
