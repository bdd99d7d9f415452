/*
 * Acts as an in-memory FIFO pipe: each Write copies its bytes into a new chunk appended to a
 * queue, and Read drains chunks from the head, across chunk boundaries if needed. The total unread
 * byte count is tracked as Length. Seeking and positioning are unsupported, and Close keeps the
 * data.
 */
using System;
using System.Collections;
using System.IO;

namespace Rebex.Mime.Util
{
	internal class QueueStream : Stream
	{
		private readonly Queue queue;
		private int size;
		/// <summary>
		/// Number of bytes already consumed from the chunk at the head of the queue.
		/// </summary>
		private int beginningOffset;

		public QueueStream()
		{
			this.queue = new Queue();
		}

		public override bool CanRead
		{
			get { return true; }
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
			get { return size; }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long v)
		{
			throw new NotSupportedException();
		}

		public override void Flush()
		{
		}

		public override void Close()
		{
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// The caller's array is copied, so later changes to it do not affect queued data. A
			// zero count enqueues an empty chunk, which Read later dequeues.
			byte[] added = new byte[count];
			Array.Copy(buffer, offset, added, 0, count);
			size += added.Length;
			queue.Enqueue(added);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = 0;
			while (count > 0)
			{
				// When no data is left, Read returns what it has so far, which is 0 on an empty
				// queue; it never blocks.
				if (this.size <= 0)
				{
					return read;
				}

				byte[] chunk = (byte[])this.queue.Peek();
				int chunkAvailable = ( chunk.Length - beginningOffset );
				// Example: chunks of 5 and 3 bytes, Read count 6. The first chunk (5 available) is
				// copied whole and dequeued, leaving count 1. The second chunk has 3 > 1, so 1
				// byte is copied, the head offset becomes 1, and the call returns 6 with size 2.
				if (chunkAvailable > count)
				{
					// part of chunk
					Array.Copy(chunk, this.beginningOffset, buffer, offset, count);
					offset += count;
					read += count;
					this.size -= count;
					beginningOffset += count;
					count = 0;
					return read;
				}
				else
				{
					// transfer whole chunk
					Array.Copy(chunk, this.beginningOffset, buffer, offset, chunkAvailable);
					queue.Dequeue();
					offset += chunkAvailable;
					read += chunkAvailable;
					this.size -= chunkAvailable;
					count -= chunkAvailable;
					beginningOffset = 0;
					// loop to transfer another chunk
				}
			}

			return read;
		}
	}
}
