/*
 * Builds a message whose body and attachment sit inside an application/ms-tnef part and checks
 * that MsgConverter treats the plainly parsed message as not ready for display and index. It then
 * parses the message again through MakeParsableForDisplayOrIndex and looks for the attachment's
 * own name. BuildTnef writes the TNEF stream by hand through WriteAttribute, so the test depends
 * on no TNEF writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MimeKit;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	/// <summary>
	/// Messages whose body and attachments travel in a TNEF part (winmail.dat): the archive indexes and shows them
	/// through MsgConverter (FileGroup2's index builder and integrity check).
	/// </summary>
	public class MsgConverterTests
	{
		[Fact]
		public void TnefMessageIsExpandedIntoItsBodyAndAttachment()
		{
			var message = new MimeMessage();
			message.From.Add(new MailboxAddress("Alice", "alice@example.org"));
			message.To.Add(new MailboxAddress("Bob", "bob@example.org"));
			message.Subject = "Report";
			var tnef = new MimePart("application", "ms-tnef")
			{
				Content = new MimeContent(new MemoryStream(BuildTnef("The numbers are up.", "report.txt", "Q3: 42"))),
				ContentTransferEncoding = ContentEncoding.Base64,
				FileName = "winmail.dat",
			};
			message.Body = new Multipart("mixed") { new TextPart("plain") { Text = "See attachment." }, tnef };

			var raw = new MemoryStream();
			message.WriteTo(raw);
			raw.Seek(0, SeekOrigin.Begin);
			// A plain parse leaves the TNEF part unopened, so the check below must refuse it.
			EmailValidator stored = new MimeParser().Parse(raw, false);

			Assert.False(MsgConverter.IsParsableForDisplayOrIndex(stored));

			// The first parse read the stream to its end.
			raw.Seek(0, SeekOrigin.Begin);
			using (EmailValidator parsable = MsgConverter.MakeParsableForDisplayOrIndex(raw))
			{
				Assert.True(MsgConverter.IsParsableForDisplayOrIndex(parsable));
				var fileNames = new List<string>();
				Collect(parsable, fileNames);
				Assert.Contains("report.txt", fileNames);
				// The winmail.dat part must be replaced by what it held, not kept beside it.
				Assert.DoesNotContain("winmail.dat", fileNames);
			}
		}

		private static void Collect(EmailValidator entity, List<string> fileNames)
		{
			if (entity.FileName != null)
				fileNames.Add(entity.FileName);
			foreach (var child in entity.ChildEntities)
				Collect(child, fileNames);
		}

		// A TNEF stream (MS-OXTNEF): signature, key, then attributes (level, id = type << 16 | tag, length, data,
		// checksum = sum of the data bytes).
		private static byte[] BuildTnef(string body, string fileName, string fileContent)
		{
			var output = new MemoryStream();
			var writer = new BinaryWriter(output);
			// BinaryWriter writes little-endian, the byte order TNEF uses.
			writer.Write(0x223E9F78);
			writer.Write((ushort)1);
			WriteAttribute(writer, 1, 0x00089006, BitConverter.GetBytes(0x00010000)); // attTnefVersion
			WriteAttribute(writer, 1, 0x0002800C, Encoding.ASCII.GetBytes(body + "\0")); // attBody
			// Level 2 attributes belong to an attachment, and this one opens it, so the title and
			// data written after it attach to it.
			WriteAttribute(writer, 2, 0x00069002, new byte[] { 1, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0, 0, 0, 0, 0 }); // attAttachRendData
			WriteAttribute(writer, 2, 0x00018010, Encoding.ASCII.GetBytes(fileName + "\0")); // attAttachTitle
			WriteAttribute(writer, 2, 0x0006800F, Encoding.ASCII.GetBytes(fileContent)); // attAttachData
			writer.Flush();
			return output.ToArray();
		}

		private static void WriteAttribute(BinaryWriter writer, byte level, int id, byte[] data)
		{
			writer.Write(level);
			writer.Write(id);
			writer.Write(data.Length);
			writer.Write(data);
			// The sum wraps at 16 bits: data bytes that add up to 70000 give a checksum of 4464.
			ushort checksum = 0;
			foreach (byte b in data)
				checksum += b;
			writer.Write(checksum);
		}
	}
}
