using System;
using System.IO;

namespace RalviRio.Core
{
	/// <summary>
	/// A memory stream sized in long values that is passed whole in remote calls (Serialize/Deserialize: length, then the bytes).
	/// </summary>
	public class MSMemoryStream : MemoryStream
	{
		public MSMemoryStream()
		{
		}

		public MSMemoryStream(long capacity)
			: base(checked((int)capacity))
		{
		}

		/// <summary>
		/// A stream holding a copy of the bytes, positioned at its start.
		/// </summary>
		public MSMemoryStream(byte[] buffer)
			: base(buffer.Length)
		{
			Write(buffer, 0, buffer.Length);
			Position = 0;
		}

		/// <summary>
		/// While set, disposing the stream (for example by a stream written over it) leaves it open.
		/// </summary>
		public bool IgnoreDispose { get; set; }

		protected override void Dispose(bool disposing)
		{
			if (!IgnoreDispose)
			{
				base.Dispose(disposing);
			}
		}

		public void Serialize(BinaryWriter writer)
		{
			writer.Write(Length);
			writer.Write(GetBuffer(), 0, checked((int)Length));
		}

		public static MSMemoryStream Deserialize(BinaryReader reader)
		{
			long length = reader.ReadInt64();
			var stream = new MSMemoryStream(length);
			byte[] data = reader.ReadBytes(checked((int)length));
			if (data.Length != length)
				throw new EndOfStreamException();
			stream.Write(data, 0, data.Length);
			stream.Position = 0;
			return stream;
		}
	}
}
