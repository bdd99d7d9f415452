/*
 * Base for text extractors keyed by a file extension. The extension must start with a dot and be
 * all lower case: ".pdf" is accepted, while ".PDF" or "pdf" throws.
 */
using System;

internal abstract class DocumentFilter
{
	private readonly string extension;

	public DocumentFilter(string extension)
	{
		if (extension == null)
		{
			throw new ArgumentNullException("extension");
		}
		if (extension.Length == 0 || extension[0] != '.' || extension.ToLowerInvariant() != extension)
		{
			throw new ArgumentOutOfRangeException("extension");
		}
		this.extension = extension;
	}

	public string Extension
	{
		get
		{
			return this.extension;
		}
	}

	public abstract string InternalName { get; }
	public abstract BinaryContent Extract(string path);

	protected readonly int MaxRecursionDepth = 10;
}
