/*
 * Holds a MIME body either in memory or as a region of a file starting at an offset. In-memory
 * bodies are shared by Clone and copied on write: Clone hands back the same instance and marks it
 * shared, and ToWritable then gives the caller a private copy. ToStream exposes the content
 * through a WrapperStream and marks the body visible. Closing that stream closes the unclosable
 * memory stream, which clears the flag and rewinds. File-based bodies are read-only, and every
 * mutating member throws for them.
 */
using System.IO;
using System;

namespace Rebex.Mime.Util
{
	internal class MailBodyStream
	{
		/// <summary>
		/// Stays null for file-based bodies, which is why memory members check _file first.
		/// </summary>
		private UnclosableMemoryStream _content;
		private FileInfo _file;
		private long _fileOffset;
		/// <summary>
		/// Set once this instance has been handed out by Clone, so more than one holder may share
		/// it.
		/// </summary>
		private bool _cloned;
		/// <summary>
		/// Marks the instance as owned by a single holder and therefore safe to modify.
		/// </summary>
		private bool _local;
		/// <summary>
		/// True while a stream returned by ToStream is open; cleared when that stream or this body
		/// is closed.
		/// </summary>
		private bool _visible;

		internal class UnclosableMemoryStream : MemoryStream
		{
			private readonly MailBodyStream _parent;

			public UnclosableMemoryStream(MailBodyStream parent)
			{
				_parent = parent;
			}

			/// <summary>
			/// Does not release the memory. It only clears the parent's in-use flag and rewinds, so
			/// the content stays readable after the wrapper is closed.
			/// </summary>
			public override void Close()
			{
				_parent.Visible = false;
				this.Position = 0;
			}
		}

		public MemoryStream Content
		{
			get
			{
				return _content;
			}
		}

		public bool IsFile
		{
			get
			{
				return ( _file != null );
			}
		}

		public bool Local
		{
			get
			{
				return _local;
			}
		}

		public bool Visible
		{
			get
			{
				return _visible;
			}
			set
			{
				_visible = value;
			}
		}

		internal MailBodyStream()
		{
			_content = new UnclosableMemoryStream(this);
		}

		internal MailBodyStream(byte[] buffer)
		{
			_content = new UnclosableMemoryStream(this);
			_content.Write(buffer, 0, buffer.Length);
		}

		internal MailBodyStream(string path, long fileOffset)
		{
			_file = new System.IO.FileInfo(path);
			_fileOffset = fileOffset;
			// A missing file is reported at construction; the file is not opened until ToStream.
			if (!_file.Exists)
			{
				throw new FileNotFoundException("File not found.", path);
			}
		}

		/// <summary>
		/// Copies only the first Length bytes, because GetBuffer may return a larger array.
		/// </summary>
		private MailBodyStream Clone(bool local)
		{
			byte[] buffer = new byte[(int)_content.Length];
			Array.Copy(_content.GetBuffer(), 0, buffer, 0, buffer.Length);
			return new MailBodyStream(buffer) { _local = local };
		}

		/// <summary>
		/// A file body gets a new instance over the same path and offset. A local body gets a fresh
		/// non-local copy, so the owner keeps exclusive use. Otherwise the same instance is shared
		/// and flagged as cloned.
		/// </summary>
		internal MailBodyStream Clone()
		{
			if (_file != null)
			{
				return new MailBodyStream(_file.FullName, _fileOffset);
			}
			if (_local)
			{
				return Clone(false);
			}

			_cloned = true;
			return this;
		}

		/// <summary>
		/// Converts the body stream to become writable, creating new data copy if needed.
		/// </summary>
		/// <exception cref="MimeException"><see cref="MimeExceptionStatus.OperationError"/> - body is in use</exception>
		/// <returns>A writable body stream.</returns>
		internal MailBodyStream ToWritable()
		{
			if (_file != null)
			{
				throw new MimeException("File-based content is not writable.", MimeExceptionStatus.OperationError);
			}
			if (_visible)
			{
				// body in use, not suitable for forking
				// if this message appear, stream targeted by MimeBody.GetContentStream wasn't closed
				throw new MimeException("Cannot clone entity content stream because it is currently in use. Make sure to call the Close method on streams returned by MimeEntity.GetContentStream.", MimeExceptionStatus.OperationError);
			}

			if (_local)
			{
				// already local, just use as it is
				return this;
			}

			// A non-shared body can be claimed by its sole holder without copying.
			if (!_cloned)
			{
				// not yet cloned, claim this one as local
				_local = true;
				return this;
			}

			// cloned, relative is local, create a new data copy
			return Clone(true);
		}

		internal Stream ToStream(bool writable)
		{
			// These asserts do nothing, so neither condition is enforced here.
			MimeUtil.Assert(!_visible, 4099);
			MimeUtil.Assert(_local || !writable, 4100);

			if (_file != null)
			{
				if (writable)
				{
					throw new MimeException("File-based content is not writable.", MimeExceptionStatus.OperationError);
				}
				// Each call opens its own FileStream, and file bodies never set the visible flag.
				FileStream fs = _file.OpenRead();
				if (_fileOffset != 0)
				{
					fs.Seek(_fileOffset, SeekOrigin.Begin);
				}
				return fs;
			}

			_visible = true;
			_content.Position = 0;
			return new WrapperStream(_content, writable);

		}

		public void Clear()
		{
			if (_file != null)
			{
				throw new MimeException("File-based content is not writable.", MimeExceptionStatus.OperationError);
			}
			_content.SetLength(0);
		}

		public void Close()
		{
			_visible = false;
			if (_file == null)
			{
				_content.Position = 0;
			}
		}

		public byte[] GetBuffer()
		{
			if (_file != null)
			{
				throw new MimeException("File-based content is not writable.", MimeExceptionStatus.OperationError);
			}
			return _content.GetBuffer();
		}

		public void SetLength(long value)
		{
			if (_file != null)
			{
				throw new MimeException("File-based content is not writable.", MimeExceptionStatus.OperationError);
			}
			_content.SetLength(value);
		}

		public byte[] ToArray()
		{
			if (_file != null)
			{
				throw new MimeException("File-based content is not writable.", MimeExceptionStatus.OperationError);
			}
			return _content.ToArray();
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			if (_file != null)
			{
				throw new MimeException("File-based content is not writable.", MimeExceptionStatus.OperationError);
			}
			_content.Write(buffer, offset, count);
		}

		public void WriteByte(byte value)
		{
			if (_file != null)
			{
				throw new MimeException("File-based content is not writable.", MimeExceptionStatus.OperationError);
			}
			_content.WriteByte(value);
		}

		public long Length
		{
			get
			{
				// Counts the bytes from the offset to the end of the file, floored at 0 when the
				// offset lies past the end.
				return ( _file == null ) ? _content.Length : Math.Max(0, _file.Length - _fileOffset);
			}
		}

		public long Position
		{
			get
			{
				if (_file != null)
				{
					throw new NotSupportedException();
				}
				else
				{
					return _content.Position;
				}
			}
			set
			{
				if (_file != null)
				{
					throw new NotSupportedException();
				}
				else
				{
					_content.Position = value;
				}
			}
		}
	}
}
