/*
 * Receives POP3 multi-line data one line at a time through LineReceiver and writes it to an inner
 * stream with dot-stuffing removed and every complete line ended by CRLF. A line holding only "."
 * marks the end and is not written. Written counts the bytes output. Any line arriving after the
 * end sets IsBroken, until ResetEndSeen is called or another lone dot arrives.
 */
using System.IO;
using Rebex.IO;
using Rebex.Mime.Util;

namespace Rebex.Net
{
	internal class DestuffingStream : LineReceiver
	{
		private readonly Stream _inner;
		private long _written;
		private bool _endSeen;
		private bool _broken;
		bool _fixInvalidEndings;

		public bool FixInvalidEndings
		{
			get { return _fixInvalidEndings; }
			set { _fixInvalidEndings = value; }
		}

		/// <summary>
		/// Starts true so that the very first line is treated as the beginning of a line for the
		/// dot checks.
		/// </summary>
		private bool _lastTerminated = true;

		public DestuffingStream(Stream inner)
		{
			_inner = inner;
		}

		public long Written
		{
			get { return _written; }
		}

		public bool EndSeen
		{
			get { return _endSeen; }
		}

		public bool IsBroken
		{
			get { return _broken; }
		}

		protected override void OnClosing()
		{
			base.OnClosing();
			// Closing this receiver also closes the inner stream, so the two share one lifetime.
			_inner.Close();
		}

		public void ResetEndSeen()
		{
			_endSeen = false;
		}

		protected override void ProcessLine(byte[] buffer, int offset, int count, bool terminated)
		{
			// Any data after the terminating dot marks the stream as broken; a later lone dot
			// clears the flag again.
			if (_endSeen) _broken = true;
			// With FixInvalidEndings on, each bare '\r' ends a line. The part before it is handled
			// recursively as a terminated line, offset and count skip past the '\r', and i = -1
			// restarts the scan at the new offset. For example, "a\rb" becomes the lines "a" and
			// "b".
			if (_fixInvalidEndings) {
				for (int i = 0; i < count; i++) {
					if (buffer[offset + i] == '\r') {
						ProcessLine(buffer, offset, i, true);
						i++;
						offset += i;
						count -= i;
						if (count == 0) {
							return;
						}
						i = -1;
					}
				}
			}
			// Dots matter only at the start of a line, meaning after a terminated previous line.
			// ".." is written as "." and a lone "." ends the data, while a dot that follows an
			// unterminated piece of the same line is kept.
			if (_lastTerminated && count > 0 && buffer[offset] == '.')
			{
				if (count == 1)
				{
					_endSeen = true;
					_broken = false;
					_lastTerminated = terminated;
					return;
				}
				offset++; count--;
			}
			// Whether this piece ended its line decides if a leading dot in the next piece is
			// treated as stuffing.
			_lastTerminated = terminated;
			_inner.Write(buffer, offset, count);
			_written += count;
			if (terminated)
			{
				// Lines are always written with CRLF, whatever ending they arrived with, and the
				// two bytes count toward Written.
				_inner.WriteByte((byte)'\r'); // line terminator
				_inner.WriteByte((byte)'\n'); // line terminator
				_written += 2;
			}
		}
	}
}
