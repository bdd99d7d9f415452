/*
 * Copies bytes unchanged from one stream to another in chunks of up to 4096 bytes, rejecting any
 * zero byte or byte above 127 with a FormatException. Encode always checks each chunk, while
 * Decode checks only when strict is set. The encoded length equals the source length.
 */
using System;

using RalviRio.Common.IO;

namespace App.Ranges
{
	/// <summary>
	/// 7bit transfer encoding.
	/// </summary>
	public class SevenBitEncoder
    : TransferEncoder
	{
		public override void Encode(System.IO.Stream fromStream, System.IO.Stream toStream)
		{
			byte[] buffer = new byte[4096];

			// Read may return fewer than 4096 bytes, so only the first result bytes are checked
			// and written.
			int result = fromStream.Read(buffer, 0, 4096);
			while(result > 0)
			{
				// The check runs before the write, so a bad chunk is never written, though earlier
				// chunks already were.
				CheckRange(buffer, 0, result);
				toStream.Write(buffer, 0, result);
				result = fromStream.Read(buffer, 0, 4096);
			}
		}

		public override Int64 GetEncodedLength(System.IO.Stream fromStream)
		{
			// 7 bit encoding will not alter the length in any way
			return fromStream.Length;
		}

		public override void Decode(System.IO.Stream fromStream, System.IO.Stream toStream, bool strict)
		{
			byte[] buffer = new byte[4096];

			int result = fromStream.Read(buffer, 0, 4096);
			while(result > 0)
			{
				if(strict)
				{
					CheckRange(buffer, 0, result );
				}

				toStream.Write(buffer, 0, result);
				result = fromStream.Read(buffer, 0, 4096);
			}
		}

		private void CheckRange(byte[] buffer, int offset, int count)
		{
			for(int i=offset; i<(offset+count); i++ )
			{
				// The accepted range is 1 to 127, so 0x00 and 0x80 both throw.
				if(buffer[i] == 0 || buffer[i] > 127)
				{
					throw new System.FormatException(
            RalviRio.Common.IO.SR.SevenBitInvalidCharacter);
				}
			}
		}
	}
}
