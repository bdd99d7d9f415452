/*
 * Holds one attachment's file name together with its extracted content. Both are required to be
 * non-null, and disposing this object releases that content.
 */
using System;

internal sealed class IndexedAttachment : IDisposable
{
	private string fileName;

	private BinaryContent body;

	public string FileName => fileName;

	public BinaryContent Body => body;

	internal IndexedAttachment(string fileName, BinaryContent body)
	{
		if (fileName == null)
		{
			throw new ArgumentNullException("fileName");
		}
		if (body == null)
		{
			throw new ArgumentNullException("body");
		}
		this.fileName = fileName;
		this.body = body;
	}

	/// <summary>
	/// Releases the content through DisposeHelper. The file name is kept.
	/// </summary>
	public void Dispose()
	{
		DisposeHelper.DisposeAndNull(ref body);
	}
}
