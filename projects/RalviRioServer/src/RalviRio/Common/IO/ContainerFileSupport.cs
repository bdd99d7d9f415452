using System.IO;

namespace RalviRio.Common.IO
{
	/// <summary>
	/// The file operations the content container file (ContainerFile) opens, moves and deletes its files with.
	/// </summary>
	internal static class InstalledFileProvider
	{
		/// <summary>Opens the file for reading and writing, creating it if it does not exist.</summary>
		public static FileStream OpenWrite(string path)
		{
			return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
		}

		public static FileStream OpenReadOnly(string path)
		{
			return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		/// <summary>Deletes the file if it exists.</summary>
		public static void Delete(string path)
		{
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		public static void Move(string from, string to)
		{
			File.Move(from, to);
		}
	}

	internal static class StreamUtilities
	{
		/// <summary>Copies the rest of the source into the destination.</summary>
		public static void Copy(Stream source, Stream destination)
		{
			StreamHelper.CopyToEnd(source, destination);
		}
	}

	internal static class IOUtilities
	{
		public static string GetFileIOExceptionMessage(string path)
		{
			return "The file '" + path + "' is not a valid container file or is damaged.";
		}
	}

	/// <summary>
	/// Writes through to the stream it wraps (leaving it open) and counts the bytes written.
	/// </summary>
	internal sealed class SizeStream : Stream
	{
		private readonly Stream inner;

		public SizeStream(Stream inner)
		{
			this.inner = inner;
		}

		public long BytesWritten { get; private set; }

		public override bool CanRead => false;
		public override bool CanSeek => false;
		public override bool CanWrite => true;
		public override long Length => BytesWritten;

		public override long Position
		{
			get { return BytesWritten; }
			set { throw new System.NotSupportedException(); }
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			inner.Write(buffer, offset, count);
			BytesWritten += count;
		}

		public override void Flush()
		{
			inner.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count) => throw new System.NotSupportedException();
		public override long Seek(long offset, SeekOrigin origin) => throw new System.NotSupportedException();
		public override void SetLength(long value) => throw new System.NotSupportedException();
	}
}
