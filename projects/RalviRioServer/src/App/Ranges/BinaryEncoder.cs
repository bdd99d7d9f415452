using PathUtils;

using System;

namespace App.Ranges
{
	/// <summary>
	/// Handles raw data - works just like still having the stream untouched
	/// </summary>
	public class BinaryEncoder
    : TransferEncoder
	{

		/// <summary>
		/// Encode stream.
		/// </summary>
		public override void Encode(System.IO.Stream fromStream, System.IO.Stream toStream)
		{
			StreamCopier.CopyTo(fromStream, toStream);
		}

		/// <summary>
		/// Decodes a stream.
		/// </summary>
		public override void Decode(System.IO.Stream fromStream, System.IO.Stream toStream, bool strict)
		{
			StreamCopier.CopyTo(fromStream, toStream);
		}

		public override Int64 GetEncodedLength(System.IO.Stream fromStream)
		{
			return fromStream.Length;
		}

	}
}
