using System;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using Lucene.Net.Store;

/// <summary>
/// Index input connected to a <see cref="ContainerStream"/>.
/// <para>
/// There can by multiple object instances of this stream type per container stream (Lucene workflow).
/// </para>
/// </summary>
/// <remarks>
/// <see cref="BufferedIndexInput"/> is supplied by Lucene.
/// </remarks>
internal sealed class ContainerIndexInput : BufferedIndexInput, IDisposable
{
	#region Member variables

	private bool isClone = false;
	private ContainerStream istream;
	private long ipos;

	#endregion

	#region Constructors

	private ContainerIndexInput()
		: base("ContainerIndexInput")
	{ }

	/// <summary>
	/// Created via an <see cref="ContainerDirectory"/> object.
	/// </summary>
	/// <param name="stream">The source stream to operate therein.</param>
	public ContainerIndexInput(ContainerStream stream)
		: base("ContainerIndexInput")
	{
		this.isClone = false;
		this.istream = stream;
		this.ipos = 0;
	}

	#endregion

	#region BufferedIndexInput overrides

	public override long Length => this.istream.Length;

	protected override void SeekInternal(long position)
	{
		this.ipos = position;
	}

	protected override void ReadInternal(byte[] b, int offset, int len)
	{
		int totalBytesRead = 0;
		do
		{
			int currentBytesRead = this.istream.SeekAndRead(this.ipos, b, offset + totalBytesRead, len - totalBytesRead);
			this.ipos += currentBytesRead;
			if (currentBytesRead == 0)
			{
				throw new System.IO.IOException("read past EOF");
			}
			totalBytesRead += currentBytesRead;
		} while (totalBytesRead < len);
	}

	#endregion

	#region IDisposable implementation

	public new void Dispose()
	{
		Dispose(true);
	}

	protected override void Dispose(bool disposing)
	{
		if (!this.isClone)
		{
			DisposeHelper.DisposeAndNull(ref this.istream);
		}
		GC.SuppressFinalize(this);
	}

	#endregion

	#region Member methods

	/// <summary>
	/// Creates a deep copy of an object.
	/// </summary>
	/// <returns>A deep copy of an object.</returns>
	public override Object Clone()
	{
		ContainerIndexInput clone = (ContainerIndexInput)base.Clone();
		clone.isClone = true;
		return clone;
	}

	#endregion
}
