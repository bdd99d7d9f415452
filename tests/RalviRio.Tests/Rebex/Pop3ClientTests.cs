/*
 * Puts a message into INBOX over IMAP, finds it over POP3 by its Message-ID, downloads it and
 * deletes it. A second session then checks that the message is gone.
 */
using System;
using System.IO;
using System.Text;
using Rebex.Net;
using Xunit;

namespace RalviRio.Tests.Rebex
{
	/// <summary>
	/// The POP3 client (over the in-tree POP3 helpers) against the dovecot that .ci/services/dovecot.sh starts on
	/// localhost (account rrtest/rrtest; RR_POP3_PORT points elsewhere). The message is put there by IMAP APPEND.
	/// </summary>
	[Collection("Dovecot")]
	public class Pop3ClientTests
	{
		[Fact]
		public void ListsDownloadsAndDeletesMessage()
		{
			// A GUID-based Message-ID lets the test pick out its own message among any others in
			// the shared INBOX.
			string id = Guid.NewGuid().ToString("N") + "@example.org";
			// The body line starting with a dot checks that the dot-stuffing used in POP3
			// transfers is undone on download.
			string raw = "From: alice@example.org\r\nTo: bob@example.org\r\nSubject: Pop check\r\nMessage-ID: <" + id + ">\r\n\r\n" +
				"line one\r\n.starts with a dot\r\n";
			using (Imap imap = TestDovecot.ConnectImap())
			{
				imap.StoreMessage("INBOX", new MemoryStream(Encoding.ASCII.GetBytes(raw)));
				imap.Disconnect();
			}

			using (Pop3 pop3 = new Pop3())
			{
				pop3.Connect(TestDovecot.Host, int.Parse(Environment.GetEnvironmentVariable("RR_POP3_PORT") ?? "110"));
				pop3.Login("rrtest", "rrtest");
				Pop3MessageInfo found = null;
				foreach (Pop3MessageInfo info in pop3.GetMessageList(Pop3ListFields.Envelope))
				{
					if (info.MessageId != null && info.MessageId.Id == id)
						found = info;
				}
				Assert.NotNull(found);
				Assert.Equal("Pop check", found.Subject);
				Assert.NotNull(found.UniqueId);

				MemoryStream message = new MemoryStream();
				pop3.GetMessage(found.SequenceNumber, message);
				string text = Encoding.ASCII.GetString(message.ToArray());
				Assert.Contains("\r\n.starts with a dot\r\n", text);
				// The size reported in the message list must equal the number of bytes downloaded.
				Assert.Equal(found.Length, message.Length);

				// POP3 commits deletions only when the session is closed, so the check that the
				// message is gone runs in a new session.
				pop3.Delete(found.SequenceNumber);
				pop3.Disconnect();
			}

			using (Pop3 pop3 = new Pop3())
			{
				pop3.Connect(TestDovecot.Host, int.Parse(Environment.GetEnvironmentVariable("RR_POP3_PORT") ?? "110"));
				pop3.Login("rrtest", "rrtest");
				foreach (Pop3MessageInfo info in pop3.GetMessageList(Pop3ListFields.Envelope))
					Assert.False(info.MessageId != null && info.MessageId.Id == id, "the deleted message is gone");
				pop3.Disconnect();
			}
		}
	}
}
