/*
 * Splits a written byte stream into lines and hands each one to ProcessLine. Bytes collect in an
 * internal buffer until a line ending is found. CRLF and, outside binary mode, a bare LF end a
 * line, and the terminator is stripped. A line longer than the maximum is passed on in
 * unterminated pieces of exactly that length. Because a CR can end one Write and its LF start the
 * next, the last buffered byte is remembered between calls. Close flushes any pending partial line
 * and then calls OnClosing.
 */
using System.Diagnostics;
using System;
using System.IO;

namespace Rebex.Mime.Util
{
	internal abstract class LineReceiver : Stream
	{
		/// <summary>
		/// Holds the current line; its length stays below the maximum after every Append.
		/// </summary>
		private readonly MemoryStream _buffer = new MemoryStream();
		private readonly int _maxLineLength;
		/// <summary>
		/// Last byte appended, or 0 after a line is processed; a value of 13 means the buffer ends
		/// in a CR awaiting a possible LF.
		/// </summary>
		private byte _lastByte;
		/// <summary>
		/// In binary mode an LF stays part of the data and is passed on unterminated, and a CR
		/// followed by a CR is kept.
		/// </summary>
		private bool _binary;

		protected abstract void ProcessLine(byte[] buffer, int offset, int count, bool terminated);

		public bool Binary
		{
			get
			{
				return _binary;
			}
			set
			{
				_binary = value;
			}
		}

		public int MaxLineLength
		{
			get
			{
				return _maxLineLength;
			}
		}

		public LineReceiver(int maxLineLength)
		{
			if (maxLineLength < 74 || maxLineLength > 262144)
			{
				throw new ArgumentOutOfRangeException("maxLineLength");
			}
			_maxLineLength = maxLineLength;
		}

		public LineReceiver()
			: this(65536)
		{
		}

		/// <summary>
		/// Fills the line buffer; whenever it would reach the maximum, exactly enough bytes are
		/// written to hit it and the chunk is flushed unterminated. Example: max 74, 70 buffered,
		/// count 10: 4 bytes are written and flushed, then the remaining 6 are buffered. A count
		/// equal to the free space also triggers a flush.
		/// </summary>
		private void Append(byte[] buffer, int index, int count)
		{
			while (count > 0)
			{
				int addition = _maxLineLength - (int)_buffer.Length;
				if (count < addition)
				{
					_buffer.Write(buffer, index, count);
					index += count;
					_lastByte = buffer[index - 1];
					return;
				}
				_buffer.Write(buffer, index, addition);
				Process(false);
				index += addition;
				count -= addition;
			}
		}

		private void Process(bool terminated)
		{
			// GetBuffer exposes the stream's internal array, so only the first Length bytes are
			// valid; the buffer is reset right after, so ProcessLine must not keep the array.
			ProcessLine(_buffer.GetBuffer(), 0, (int)_buffer.Length, terminated);

			_buffer.SetLength(0);
			_lastByte = 0;
		}

		public override void Write(byte[] buffer, int index, int count)
		{
			if (count <= 0)
			{
				return;
			}

			// A CR that ended the previous write was buffered; an LF opening this write completes
			// a CRLF, so the CR is dropped and the line ends.
			if (_lastByte == 13 && buffer[index] == 10)
			{
				// remove CR from current CRLF terminated line
				_buffer.SetLength(_buffer.Length - 1);
				Process(true);
				index++;
				count--;
			}

			int bound = index + count;
			int left = index;   // buffer do not contain line data before this position
			while (left < bound)
			{
				int n = left;

				// Scans for CR. Example "AB\r\nCD": the CR at index 2 is followed by an LF, so
				// "AB" is processed as terminated, and "CD" is buffered when the scan reaches
				// bound.
				while (buffer[n] != 13)
				{
					if (buffer[n] == 10)
					{
						if (!_binary)
						{
							// LF line termination found
							Append(buffer, left, n - left);
							Process(true);
						}
						else
						{
							// in binary mode, LF is kept as part of the line
							Append(buffer, left, n - left + 1);
							Process(false);
						}
						left = n + 1;
					}

					n++;
					if (n >= bound)
					{
						Append(buffer, left, bound - left);
						return;
					}
				}

				n++;
				// A CR as the last byte of this write is buffered along with the rest; the check
				// at the top of the next Write decides whether it was half of a CRLF.
				if (n == bound)
				{
					Append(buffer, left, bound - left);
					return;
				}

				if (buffer[n] == 10)
				{
					// CRLF line termination found
					Append(buffer, left, n - left - 1);
					Process(true);
				}
				else
				{
					// A CR followed by another CR drops the first one, and the scan restarts at
					// the second one, which may still begin a CRLF.
					if (buffer[n] == 13 && !_binary)
					{
						Append(buffer, left, n - left - 1);
						left = n;
						continue;
					}
					// A lone CR followed by any other byte is kept as data together with that
					// byte.
					Append(buffer, left, n - left + 1);
				}

				// match new left-most position
				left = n + 1;
			}
		}

		public override void Flush()
		{
		}

		public override void Close()
		{
			// A pending buffer holding only a single CR is discarded; any other leftover bytes go
			// out as a final unterminated line.
			if (_buffer.Length != 1 || _buffer.GetBuffer()[0] != 13)
			{
				if (_buffer.Length > 0)
				{
					Process(false);
				}
			}
			OnClosing();
		}

		protected virtual void OnClosing()
		{
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long v)
		{
			throw new NotSupportedException();
		}
	}
}
