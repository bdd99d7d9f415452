/*
 * Parses a multipart message, containing an encoded subject, a quoted-printable text part, a
 * base64 attachment and an embedded message, into an entity tree. It checks the decoded subject,
 * the parts and the attachment's data. It then builds the tree back and expects the exact original
 * text.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	/// <summary>
	/// The form a message is archived in: MimeParser splits it into MIME entities, MimeBuilder writes it back
	/// when the message is retrieved (IMAP FETCH, download, export).
	/// </summary>
	public class ArchiveMimeFormatTests
	{
		/// <summary>
		/// The Content-Type header is folded over two lines; the rebuilt text must keep that
		/// folding, because the comparison at the end is exact.
		/// </summary>
		private const string Message =
			"From: Alice <alice@example.org>\r\n" +
			"To: Bob <bob@example.org>\r\n" +
			"Subject: =?utf-8?q?Quartalsbericht_f=C3=BCr_Q3?=\r\n" +
			"Date: Tue, 01 Dec 2026 10:00:00 +0000\r\n" +
			"MIME-Version: 1.0\r\n" +
			"Content-Type: multipart/mixed;\r\n boundary=\"outer\"\r\n" +
			"\r\n" +
			"--outer\r\n" +
			"Content-Type: text/plain; charset=utf-8\r\n" +
			"Content-Transfer-Encoding: quoted-printable\r\n" +
			"\r\n" +
			"Die Zahlen steigen =C3=BCberall.\r\n" +
			"--outer\r\n" +
			"Content-Type: application/pdf; name=\"report.pdf\"\r\n" +
			"Content-Disposition: attachment; filename=\"report.pdf\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"\r\n" +
			"JVBERi0xLjQKJcOkw7zDtsOfCg==\r\n" +
			"--outer\r\n" +
			"Content-Type: message/rfc822\r\n" +
			"\r\n" +
			"From: carol@example.org\r\n" +
			"Subject: Forwarded\r\n" +
			"\r\n" +
			"Inner text.\r\n" +
			"--outer--\r\n";

		[Fact]
		public void AMessageComesBackAsItWasArchived()
		{
			using (EmailValidator root = new MimeParser().Parse(new MemoryStream(Encoding.UTF8.GetBytes(Message)), true))
			{
				Assert.Equal("Quartalsbericht für Q3", root.Subject);
				Assert.True(root.ContentTypeIsMultipart);
				Assert.Equal(3, root.ChildEntities.Count);

				EmailValidator attachment = root.ChildEntities[1];
				Assert.Equal("report.pdf", attachment.FileName);
				// IsBody(false) is true for the text part and false for the attachment.
				Assert.False(attachment.IsBody(false));
				Assert.True(root.ChildEntities[0].IsBody(false));
				MemoryStream pdf = new MemoryStream();
				attachment.GetDecodedData(pdf);
				// Only the first eight bytes of the decoded attachment are compared, against a PDF
				// header.
				Assert.Equal("%PDF-1.4", Encoding.ASCII.GetString(pdf.ToArray(), 0, 8));

				EmailValidator embedded = root.ChildEntities[2];
				// The message/rfc822 part holds the forwarded message as a single child entity,
				// whose own Subject header is parsed.
				Assert.Single(embedded.ChildEntities);
				Assert.Equal("Forwarded", embedded.ChildEntities[0].Subject);

				MemoryStream rebuilt = new MemoryStream();
				new MimeBuilder().Build(rebuilt, root, true, null);
				// The comparison is string equality with the input, so header folding, transfer
				// encodings and boundaries must all survive the round trip.
				Assert.Equal(Message, Encoding.UTF8.GetString(rebuilt.ToArray()));
			}
		}
	}
}
