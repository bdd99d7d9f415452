using System;
using System.IO;
using System.Net.Mime;
using System.Text;
using App.Ranges; // the encoders (Common: the server and the client use them)
using RalviRio.Core;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	/// <summary>
	/// The IMAP listener sends decoded stored content encoded again in its Content-Transfer-Encoding and reports the
	/// encoded size beforehand (RFC822.SIZE, BODYSTRUCTURE): both must agree, and decoding must give the content back.
	/// </summary>
	public class TransferEncodingTests
	{
		private static byte[] Encode(TransferEncoder encoder, byte[] data)
		{
			using (var output = new MemoryStream())
			{
				encoder.Encode(new MemoryStream(data), output);
				return output.ToArray();
			}
		}

		private static byte[] Decode(TransferEncoder encoder, byte[] data)
		{
			using (var output = new MemoryStream())
			{
				encoder.Decode(new MemoryStream(data), output, true);
				return output.ToArray();
			}
		}

		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(56)]
		[InlineData(57)]
		[InlineData(58)]
		[InlineData(1000)]
		public void Base64SizeIsAnnouncedExactlyAndRoundTrips(int length)
		{
			byte[] data = new byte[length];
			new Random(length).NextBytes(data);
			TransferEncoder encoder = ContentEncoderFactory.CreateFromEnconding(TransferEncoding.Base64);

			byte[] encoded = Encode(encoder, data);

			Assert.Equal(encoded.Length, ContentEncodingHelper.GetEncodedLength(length));
			Assert.Equal(encoded.Length, encoder.GetEncodedLength(new MemoryStream(data)));
			Assert.Equal(Convert.ToBase64String(data), Encoding.ASCII.GetString(encoded).Replace("\r\n", ""));
			Assert.Equal(data, Decode(encoder, encoded));
		}

		[Fact]
		public void QuotedPrintableSizeIsAnnouncedExactlyAndRoundTrips()
		{
			byte[] data = Encoding.UTF8.GetBytes("Gr\u00fc\u00dfe = Hallo\r\n" + new string('x', 100) + "\r\nEnde");
			TransferEncoder encoder = ContentEncoderFactory.CreateFromEnconding(TransferEncoding.QuotedPrintable);

			byte[] encoded = Encode(encoder, data);

			Assert.Equal(encoded.Length, encoder.GetEncodedLength(new MemoryStream(data)));
			Assert.Contains("Gr=C3=BC=C3=9Fe =3D Hallo", Encoding.ASCII.GetString(encoded));
			Assert.Equal(data, Decode(encoder, encoded));
		}
	}
}
