using System;
using System.IO;

namespace App.Ranges
{
	/// <summary>
	/// A MIME content transfer encoding (RFC 2045): encodes a stream, decodes it again, and tells the encoded length.
	/// </summary>
	public abstract class TransferEncoder
	{
		public abstract void Encode(Stream fromStream, Stream toStream);

		public abstract void Decode(Stream fromStream, Stream toStream, bool strict);

		/// <summary>
		/// The length of the stream's content once encoded (counted by encoding it into a sink).
		/// </summary>
		public virtual Int64 GetEncodedLength(Stream fromStream)
		{
			using (CommonIO.CountingStream counter = new CommonIO.CountingStream())
			{
				Encode(fromStream, counter);
				return counter.Length;
			}
		}
	}
}
