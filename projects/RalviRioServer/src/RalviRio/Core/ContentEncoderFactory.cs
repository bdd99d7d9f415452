using System.Net.Mime;
using App.Ranges;

namespace RalviRio.Core
{
	/// <summary>
	/// The encoder of a stored MIME entity's Content-Transfer-Encoding (the IMAP listener sends decoded content
	/// encoded again, and reports its encoded size).
	/// </summary>
	internal static class ContentEncoderFactory
	{
		public static TransferEncoder CreateFromEnconding(TransferEncoding encoding)
		{
			switch (encoding)
			{
				case TransferEncoding.Base64:
					return new Base64Encoder();
				case TransferEncoding.QuotedPrintable:
					return new QuotedPrintableEncoder();
				case TransferEncoding.SevenBit:
					return new SevenBitEncoder();
				default:
					return new BinaryEncoder();
			}
		}
	}

	internal static class ContentEncodingHelper
	{
		/// <summary>
		/// The length of data of the given length in base64, as Base64Encoder writes it.
		/// </summary>
		public static long GetEncodedLength(long dataLength)
		{
			return Base64Encoder.GetEncodedLength(dataLength);
		}
	}
}
