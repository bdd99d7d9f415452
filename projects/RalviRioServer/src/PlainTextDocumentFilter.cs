/*
 * Reads a text file or stream into binary content as UTF-8. A byte-order mark, if present,
 * switches the encoding. Disposing the reader also closes the stream that was passed in.
 */
using System.IO;
using System.Text;

internal sealed class PlainTextDocumentFilter : DocumentFilter, IContentExtractor
{
	public PlainTextDocumentFilter(string extension)
		: base(extension)
	{
	}

	public override string InternalName
	{
		get { return "Built-in Plain Text Filter"; }
	}

	public override BinaryContent Extract(string path)
	{
		using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
		using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
		{
			return new BinaryContent(reader);
		}
	}

	public BinaryContent Extract(Stream stream)
	{
		using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
		{
			return new BinaryContent(reader);
		}
	}
}
