/*
 * Loads a multipart message from raw text, saves it and loads it again. The tests check that the
 * encoded subject, the date, the addresses, a custom header, the text body and a base64 attachment
 * all come back unchanged, including after an attachment is added to the loaded message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Rebex.Mail;
using Xunit;

namespace RalviRio.Tests.Rebex
{
	public class MimeMessageTests
	{
		/// <summary>
		/// The subject is an RFC 2047 encoded word, and the attachment's base64 body must decode to
		/// the Figures bytes.
		/// </summary>
		private const string Raw =
			"From: \"Alice Example\" <alice@example.org>\r\n" +
			"To: bob@example.org, carol@example.org\r\n" +
			"Subject: =?utf-8?B?UmVwb3J0IMOcYmVyc2ljaHQ=?=\r\n" +
			"Date: Tue, 01 Dec 2026 10:00:00 +0100\r\n" +
			"Message-ID: <m1@example.org>\r\n" +
			"X-Archive-Tag: keep\r\n" +
			"MIME-Version: 1.0\r\n" +
			"Content-Type: multipart/mixed; boundary=\"b1\"\r\n" +
			"\r\n" +
			"--b1\r\n" +
			"Content-Type: text/plain; charset=utf-8\r\n" +
			"\r\n" +
			"See the attached figures.\r\n" +
			"--b1\r\n" +
			"Content-Type: application/octet-stream; name=\"figures.bin\"\r\n" +
			"Content-Disposition: attachment; filename=\"figures.bin\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"\r\n" +
			"AAECAwQFBgcICf8=\r\n" +
			"--b1--\r\n";

		private static readonly byte[] Figures = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 255 };

		private static MailMessage RoundTrip(MailMessage message)
		{
			// ToArray copies the whole buffer whatever the stream position, so the stream needs no
			// rewind before loading.
			MemoryStream saved = new MemoryStream();
			message.Save(saved);
			MailMessage again = new MailMessage();
			again.Load(saved.ToArray());
			return again;
		}

		[Fact]
		public void MessageWithAttachmentKeepsHeadersBodyAndAttachmentWhenWrittenBack()
		{
			MailMessage message = new MailMessage();
			message.Load(Encoding.ASCII.GetBytes(Raw));

			MailMessage again = RoundTrip(message);

			Assert.Equal("Report Übersicht", again.Subject);
			Assert.Equal("Alice Example", again.From[0].DisplayName);
			Assert.Equal(new[] { "bob@example.org", "carol@example.org" }, again.To.Select(a => a.Address).ToArray());
			// The header's 10:00 at +0100 must come back as 09:00 UTC.
			Assert.Equal(new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc), again.Date.UniversalTime);
			Assert.Equal("m1@example.org", again.MessageId.Id);
			Assert.Equal("keep", again.Headers["X-Archive-Tag"].Value);
			Assert.Equal("See the attached figures.", again.BodyText.Trim());
			Attachment attachment = Assert.Single(again.Attachments);
			Assert.Equal("figures.bin", attachment.FileName);
			MemoryStream content = new MemoryStream();
			attachment.Save(content);
			Assert.Equal(Figures, content.ToArray());
		}

		[Fact]
		public void AttachmentAddedToLoadedMessageIsWrittenWithTheOthers()
		{
			MailMessage message = new MailMessage();
			message.Load(Encoding.ASCII.GetBytes(Raw));
			message.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes("a;b\r\n1;2\r\n")), "table.csv"));

			MailMessage again = RoundTrip(message);

			// The added attachment is written after the one that was loaded, and the body and
			// custom header are kept.
			Assert.Equal(new[] { "figures.bin", "table.csv" }, again.Attachments.Select(a => a.FileName).ToArray());
			Assert.Equal("See the attached figures.", again.BodyText.Trim());
			Assert.Equal("keep", again.Headers["X-Archive-Tag"].Value);
		}
	}
}
