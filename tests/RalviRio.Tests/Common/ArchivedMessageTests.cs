/*
 * Parses fixed MIME text with MimeParser and wraps the entity in MailMessageOnMimeEntity and
 * ArchivedMessage. The test then checks what the IMailMessage returns: addresses, subject,
 * priority, the body in each format, and the attachments named by AttachmentHelper. The first
 * message is multipart, with a quoted-printable UTF-8 text part and three base64 parts. The second
 * is a single quoted-printable HTML part with no attachments.
 */
using System.IO;
using System.Text;
using RalviRio.Common.Mail;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>The web access and the client's inspector read an archived message through ArchivedMessage: its header
    /// fields, its body and the attachments a reader can open.</summary>
    public class ArchivedMessageTests
    {
        /// <summary>
        /// Four parts in order: the text, a named PDF attachment, an inline image with a generic
        /// file name and a Content-ID, and an image attachment whose name already ends in .png.
        /// </summary>
        private const string Message =
            "From: Alice Example <alice@example.com>\r\n" +
            "To: bob@example.com\r\n" +
            "Cc: carol@example.com\r\n" +
            "Subject: Quarterly report\r\n" +
            "X-Priority: 1\r\n" +
            "MIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b1\"\r\n" +
            "\r\n" +
            "--b1\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "Content-Transfer-Encoding: quoted-printable\r\n" +
            "\r\n" +
            "Gr=C3=BC=C3=9Fe, see the report.\r\n" +
            "--b1\r\n" +
            "Content-Type: application/pdf; name=\"report.pdf\"\r\n" +
            "Content-Disposition: attachment; filename=\"report.pdf\"\r\n" +
            "Content-Transfer-Encoding: base64\r\n" +
            "\r\n" +
            "JVBERi0xLjQK\r\n" +
            "--b1\r\n" +
            "Content-Type: image/png\r\n" +
            "Content-Disposition: inline; filename=\"image1\"\r\n" +
            "Content-ID: <logo@example.com>\r\n" +
            "Content-Transfer-Encoding: base64\r\n" +
            "\r\n" +
            "iVBORw0KGgo=\r\n" +
            "--b1\r\n" +
            "Content-Type: image/png\r\n" +
            "Content-Disposition: attachment; filename=\"image.png\"\r\n" +
            "Content-Transfer-Encoding: base64\r\n" +
            "\r\n" +
            "iVBORw0KGgo=\r\n" +
            "--b1--\r\n";

        [Fact]
        public void ReadsHeadersBodyAndNamedAttachments()
        {
            EmailValidator entity = new MimeParser().Parse(new MemoryStream(Encoding.ASCII.GetBytes(Message)), false);
            // The same Gid 7 and Mid 42 go to both the archive info and MailMessageOnMimeEntity.
            var info = new MessageArchiveInfo { Gid = 7, Mid = 42, Folder = "Inbox" };
            using (var msg = new ArchivedMessage(info, new MailMessageOnMimeEntity(7, 42, entity), entity))
            {
                IMailMessage mail = msg.Mail;
                Assert.Equal("alice@example.com", mail.From[0].EmailAddress);
                Assert.Equal("Alice Example", mail.From[0].DisplayName);
                Assert.Equal("bob@example.com", mail.To[0].EmailAddress);
                Assert.Equal("carol@example.com", mail.Cc[0].EmailAddress);
                // The message has no Bcc header, and the list comes back null rather than empty.
                Assert.Null(mail.Bcc);
                Assert.Equal("Quarterly report", mail.Subject);
                // The header value X-Priority: 1 is read as Priority 1.
                Assert.Equal(1, mail.Priority);
                Assert.Equal(BodyFormat.PlainText, mail.BodyFormat);
                using (BinaryContent body = mail.GetPlainTextBody())
                {
                    // The quoted-printable bytes are UTF-8, so the decoded body must show the
                    // umlaut and the sharp s.
                    Assert.Equal("Grüße, see the report.", body.ToString());
                }
                using (BinaryContent html = mail.GetHtmlBody())
                {
                    // A plain-text message still yields an HTML body that holds its text.
                    Assert.Contains("see the report.", html.ToString());
                }

                // a real name stays as it is, a generic one gets its type's extension unless it already ends in it
                IMailAttachment[] attachments = AttachmentHelper.GetAttachmentsWithFileName(mail);
                // The names follow part order. report.pdf is kept. image1 is generic and gains
                // .png from image/png. image.png already ends in that extension and is left as it
                // is.
                Assert.Equal(new[] { "report.pdf", "image1.png", "image.png" }, System.Array.ConvertAll(attachments, a => a.FileName));
                Assert.Equal("logo@example.com", attachments[1].ContentID);
                var mime = (MimeEntityReference)System.Array.Find(attachments[0].References, r => r is MimeEntityReference);
                var output = new MemoryStream();
                // GetDecodedData writes the part's content with its base64 transfer encoding
                // undone, so the output must equal the PDF header asserted next.
                mime.MimeEntity.GetDecodedData(output);
                Assert.Equal("%PDF-1.4\n", Encoding.ASCII.GetString(output.ToArray()));
                Assert.Equal(2, ((IndexReference)System.Array.Find(attachments[0].References, r => r is IndexReference)).Index);
            }
        }

        [Fact]
        public void AnHtmlOnlyMessageOffersNoPlainText()
        {
            const string html = "From: a@example.com\r\nSubject: html\r\nContent-Type: text/html; charset=iso-8859-1\r\n" +
                "Content-Transfer-Encoding: quoted-printable\r\n\r\n<p>Gr=FC=DFe</p>\r\n";
            EmailValidator entity = new MimeParser().Parse(new MemoryStream(Encoding.ASCII.GetBytes(html)), false);
            // The archive info is empty and MailMessageOnMimeEntity is built without Gid and Mid;
            // reading the body and attachments needs neither.
            using (var msg = new ArchivedMessage(new MessageArchiveInfo(), new MailMessageOnMimeEntity(entity), entity))
            {
                Assert.Equal(BodyFormat.Html, msg.Mail.BodyFormat);
                // Without a text/plain part there is no plain-text body: the call returns null,
                // not a text converted from the HTML.
                Assert.Null(msg.Mail.GetPlainTextBody());
                using (BinaryContent body = msg.Mail.GetHtmlBody())
                {
                    // The ISO-8859-1 quoted-printable bytes decode to the same text as the UTF-8
                    // test above, and Trim drops the trailing line break.
                    Assert.Equal("<p>Grüße</p>", body.ToString().Trim());
                }
                // A single-part HTML message gives no attachments.
                Assert.Empty(AttachmentHelper.GetAttachmentsWithFileName(msg.Mail));
            }
        }
    }
}
