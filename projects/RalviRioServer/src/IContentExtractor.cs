/*
 * Turns a stream into a BinaryContent result.
 */
using System.IO;

internal interface IContentExtractor
{
	BinaryContent Extract(Stream stream);
}
