using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using Xunit;

namespace RalviRio.Tests.ServerRest
{
	/// <summary>
	/// The "msg" download of an archived message (REST API's DownloadMessage, web access's message resource):
	/// MsgConverter writes the MIME message as an Outlook .msg file (a compound file holding the subject).
	/// </summary>
	public class MsgDownloadTests
	{
		[Fact]
		public void MimeMessageBecomesOutlookMsgFile()
		{
			var message = new MimeMessage();
			message.From.Add(new MailboxAddress("Alice", "alice@example.org"));
			message.To.Add(new MailboxAddress("Bob", "bob@example.org"));
			message.Subject = "Quarterly report";
			message.Body = new TextPart("plain") { Text = "The numbers are up." };
			var mime = new MemoryStream();
			message.WriteTo(mime);

			var msg = new MemoryStream();
			MsgConverter.ToOutlookMsg(mime, 0, msg);

			byte[] bytes = msg.ToArray();
			Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }, bytes.Take(8).ToArray());
			Assert.Contains("Quarterly report", Encoding.Unicode.GetString(bytes));
		}
	}
}
