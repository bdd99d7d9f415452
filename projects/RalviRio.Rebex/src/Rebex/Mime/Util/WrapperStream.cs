/*
 * Forwards stream calls to an inner stream. Write and Flush are refused when the wrapper was
 * created read-only, and CanWrite reports that. After Close the inner reference is dropped, and
 * every member then throws ObjectDisposedException. Other members pass straight through.
 */
using System;
using System.IO;

namespace Rebex.Mime.Util
{
	internal class WrapperStream : Stream
	{
		private readonly bool _writable;
		/// <summary>
		/// Set to null by Close; CheckState uses null as the disposed marker.
		/// </summary>
		private Stream _inner;

		private void CheckState()
		{
			if (_inner == null)
			{
				throw new ObjectDisposedException("WrapperStream");
			}
		}

		internal WrapperStream(Stream inner, bool writable)
		{
			_inner = inner;
			_writable = writable;
		}

		public override bool CanRead
		{
			get
			{
				CheckState();
				return _inner.CanRead;
			}
		}

		public override bool CanSeek
		{
			get
			{
				CheckState();
				return _inner.CanSeek;
			}
		}

		public override bool CanWrite
		{
			get
			{
				CheckState();
				if (!_writable)
				{
					return false;
				}

				return _inner.CanWrite;
			}
		}

		public override void Flush()
		{
			CheckState();
			if (!_writable)
			{
				throw new IOException("The stream is read-only.");
			}
			_inner.Flush();
		}

		public override long Length
		{
			get
			{
				CheckState();
				return _inner.Length;
			}
		}

		public override long Position
		{
			get
			{
				CheckState();
				return _inner.Position;
			}
			set
			{
				CheckState();
				_inner.Position = value;
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckState();
			return _inner.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			CheckState();
			return _inner.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			CheckState();
			_inner.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckState();
			if (!_writable)
			{
				throw new IOException("The stream is read-only.");
			}
			_inner.Write(buffer, offset, count);
		}

		/// <summary>
		/// Closes the inner stream once; repeated calls do nothing. When the inner stream is a
		/// body's unclosable memory stream, this call is what clears that body's in-use flag.
		/// </summary>
		public override void Close()
		{
			if (_inner != null)
			{
				_inner.Close();
				_inner = null;
			}
		}
	}
}
