using System;
using System.IO;
using Lucene.Net.Store;
using RalviRio.Core;
using RalviRio.Common.Interfaces;

/// <summary>
/// Output IndexOutput to a supplied <see cref="ContainerFile"/>.
/// </summary>
/// <remarks>
/// A deep copy of the IndexOutput object will be generated (MemoryStream).
/// Copy will occure by calling the Close method of this object (flush).
/// <see cref="BufferedIndexOutput"/> is supplied by Lucene.
/// </remarks>
internal sealed class ContainerIndexOutput : BufferedIndexOutput, IDisposable
{
	#region Member variables

	private ContainerFile containerFile;
	private string name;
	private MSMemoryStream bufferStream;

	#endregion

	#region Constructor

	/// <summary>
	/// Created via an <see cref="ContainerDirectory"/> object.
	/// </summary>
	/// <param name="containerFile">The destination container file.</param>
	/// <param name="name">The name of the destination stream.</param>
	public ContainerIndexOutput(ContainerFile containerFile, string name)
	{
		this.containerFile = containerFile;
		this.name = name;
		this.bufferStream = new MSMemoryStream();
	}

	#endregion

	#region BufferedIndexOutput overrides

	public override long Length => this.bufferStream.Length;

	public override void Seek(long pos)
	{
		base.Seek(pos);
		this.bufferStream.Seek(pos, SeekOrigin.Begin);
	}

	protected override void FlushBuffer(byte[] b, int offset, int size)
	{
		this.bufferStream.Write(b, offset, size);
	}

	#endregion

	#region IDisposable implementation

	public new void Dispose()
	{
		Dispose(true);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		if (this.bufferStream != null && this.containerFile != null && this.name != null)
		{
			this.bufferStream.Seek(0, SeekOrigin.Begin);
			this.containerFile.CreateStream(this.name, this.bufferStream, this.bufferStream.Length);
		}
		DisposeHelper.DisposeAndNull(ref this.bufferStream);
		this.containerFile = null;
		this.name = null;
		GC.SuppressFinalize(this);
	}

	#endregion

}
