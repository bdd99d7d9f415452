using System;
using System.IO;

namespace App.Ranges
{
	/// <summary>
	/// Base64 transfer encoding (RFC 2045 section 6.8) with lines of at most 76 characters, over Base64Stream.
	/// </summary>
	public class Base64Encoder
		: TransferEncoder
	{
		public const int LineLength = 76;

		public override void Encode(Stream fromStream, Stream toStream)
		{
			Base64Stream encoder = new Base64Stream(toStream, LineLength);
			try
			{
				StreamCopier.CopyTo(fromStream, encoder);
			}
			finally
			{
				encoder.Close();
			}
		}

		public override void Decode(Stream fromStream, Stream toStream, bool strict)
		{
			Base64Stream decoder = new Base64Stream(fromStream, true);
			decoder.Strict = strict;
			try
			{
				StreamCopier.CopyTo(decoder, toStream);
			}
			finally
			{
				decoder.Close();
			}
		}

		/// <summary>
		/// Base64 of the stream's rest on one line (no CR LF), as an XML element's content wants it (EWS CreateItem's MimeContent).
		/// </summary>
		public static void DirectEncodeWithoutCRLF(Stream fromStream, Stream toStream)
		{
			Base64Stream encoder = new Base64Stream(toStream, 0);
			try
			{
				StreamCopier.CopyTo(fromStream, encoder);
			}
			finally
			{
				encoder.Close();
			}
		}

		public override Int64 GetEncodedLength(Stream fromStream)
		{
			return GetEncodedLength(fromStream.Length);
		}

		/// <summary>
		/// Four characters for every three bytes begun, and CR LF after every full line of 76 characters.
		/// </summary>
		public static Int64 GetEncodedLength(Int64 dataLength)
		{
			Int64 chars = (dataLength + 2) / 3 * 4;
			return chars + chars / LineLength * 2;
		}
	}
}
