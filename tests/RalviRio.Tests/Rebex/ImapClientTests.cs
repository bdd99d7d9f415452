/*
 * Exercises the IMAP client against a live dovecot account. Each test makes a folder with a random
 * "RR-" name, stores raw messages into it, reads them back through the client and deletes the
 * folder in a finally block, so a failed assertion leaves no folder behind. The Dovecot collection
 * keeps these tests from running in parallel with the other tests that share the account.
 */
using System;
using System.IO;
using System.Text;
using Rebex.Mime;
using Rebex.Net;
using Xunit;

namespace RalviRio.Tests.Rebex
{
	/// <summary>
	/// The in-tree IMAP client against the dovecot that .ci/services/dovecot.sh starts on localhost
	/// (account rrtest/rrtest; RR_IMAP_HOST and RR_IMAP_PORT point elsewhere).
	/// </summary>
	[Collection("Dovecot")]
	public class ImapClientTests
	{
		[Fact]
		public void LogsInListsFoldersAndFetchesStoredMessage()
		{
			// Eight hex characters of a new GUID keep the folder names of separate tests and runs
			// apart.
			string folder = "RR-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string raw = "From: Alice <alice@example.org>\r\nTo: bob@example.org\r\nSubject: Quarterly report\r\n" +
				"Message-ID: <q1@example.org>\r\nDate: Tue, 01 Dec 2026 10:00:00 +0000\r\n\r\nNumbers are up.\r\n";
			using (Imap imap = TestDovecot.ConnectImap())
			{
				imap.CreateFolder(folder);
				try
				{
					imap.StoreMessage(folder, new MemoryStream(Encoding.ASCII.GetBytes(raw)));

					bool listed = false;
					// Every listed folder is checked without breaking out early; the flag only
					// records whether the new one appeared.
					foreach (ImapFolder f in imap.GetFolderList())
						listed |= f.Name == folder;
					Assert.True(listed, "the new folder is listed");

					imap.SelectFolder(folder);
					// Envelope fields carry the subject and sender. The full message is then
					// fetched by its unique id and parsed as MIME.
					ImapMessageCollection list = imap.GetMessageList(ImapListFields.Envelope);
					Assert.Single(list);
					Assert.Equal("Quarterly report", list[0].Subject);
					Assert.Equal("alice@example.org", list[0].From[0].Address);

					MimeMessage message = imap.GetMimeMessage(list[0].UniqueId);
					Assert.Equal("Quarterly report", message.Subject);
					Assert.Contains("Numbers are up.", message.ContentString);
				}
				finally
				{
					// INBOX is selected first, so the folder being deleted is no longer the
					// selected one.
					imap.SelectFolder("INBOX");
					imap.DeleteFolder(folder);
					imap.Disconnect();
				}
			}
		}

		[Fact]
		public void BodyTextIsTheFirstPlainTextPart()
		{
			string folder = "RR-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// as a mailing list sends it: the original message wrapped, its footer appended as a text part
			string raw = "From: alice@example.org\r\nTo: list@example.org\r\nSubject: Notes\r\nMIME-Version: 1.0\r\n" +
				"Content-Type: multipart/mixed; boundary=\"outer\"\r\n\r\n" +
				"--outer\r\nContent-Type: multipart/mixed; boundary=\"inner\"\r\n\r\n" +
				"--inner\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\nThe message itself.\r\n" +
				"--inner--\r\n" +
				"--outer\r\nContent-Type: text/plain; charset=us-ascii\r\nContent-Disposition: inline\r\n\r\nList footer.\r\n" +
				"--outer--\r\n";
			using (Imap imap = TestDovecot.ConnectImap())
			{
				imap.CreateFolder(folder);
				try
				{
					imap.StoreMessage(folder, new MemoryStream(Encoding.ASCII.GetBytes(raw)));
					imap.SelectFolder(folder);

					// The wrapped part comes before the footer in document order. The body text
					// must therefore come from it, not from the text part appended after it.
					ImapMessageCollection list = imap.GetMessageList(ImapListFields.Body);
					Assert.Single(list);
					Assert.Contains("The message itself.", list[0].BodyText);
				}
				finally
				{
					imap.SelectFolder("INBOX");
					imap.DeleteFolder(folder);
				}
			}
		}

		[Fact]
		public void PurgingTheLastMessageLeavesAnEmptyFolder()
		{
			string folder = "RR-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			using (Imap imap = TestDovecot.ConnectImap())
			{
				imap.CreateFolder(folder);
				try
				{
					// Selecting the folder before storing makes CurrentFolder describe it, so its
					// message count can be read after the purge.
					imap.SelectFolder(folder);
					string uniqueId = imap.StoreMessage(folder, new MemoryStream(Encoding.ASCII.GetBytes("Subject: gone\r\n\r\nbye\r\n")));
					imap.DeleteMessage(uniqueId);
					// Purge expunges the message flagged as deleted; until then the folder would
					// still count it.
					imap.Purge();

					Assert.Equal(0, imap.CurrentFolder.TotalMessageCount);
					Assert.Empty(imap.GetMessageList());
				}
				finally
				{
					imap.SelectFolder("INBOX");
					imap.DeleteFolder(folder);
				}
			}
		}

		[Fact]
		public void AMessageRefusedForItsSequenceNumberLeavesItsUniqueIdFree()
		{
			string folder = "RR-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			using (Imap imap = TestDovecot.ConnectImap())
			{
				imap.CreateFolder(folder);
				try
				{
					imap.SelectFolder(folder);
					string first = imap.StoreMessage(folder, new MemoryStream(Encoding.ASCII.GetBytes("Subject: one\r\n\r\n1\r\n")));
					imap.StoreMessage(folder, new MemoryStream(Encoding.ASCII.GetBytes("Subject: two\r\n\r\n2\r\n")));
					ImapMessageCollection before = imap.GetMessageList();
					imap.DeleteMessage(first);
					imap.Purge();
					ImapMessageCollection after = imap.GetMessageList();

					// after the purge the second message is number 1, the number the first one had
					var merged = new ImapMessageCollection();
					merged.Add(before[0]);
					// The collection refuses a second entry with sequence number 1 and throws an
					// ArgumentException. before[1] is the same message as after[0] and so has the
					// same unique id, yet adding it still succeeds, which leaves two entries.
					Assert.Throws<ArgumentException>(() => merged.Add(after[0]));
					merged.Add(before[1]);
					Assert.Equal(2, merged.Count);
				}
				finally
				{
					imap.SelectFolder("INBOX");
					imap.DeleteFolder(folder);
				}
			}
		}

		[Fact]
		public void StartTlsSecuresTheSessionOnlyForAnAcceptedCertificate()
		{
			// dovecot's certificate is Debian's self-signed snakeoil one
			using (Imap imap = new Imap())
			{
				imap.Timeout = 20000;
				// Accepting every server certificate lets the explicit (STARTTLS) handshake finish
				// on the server's self-signed certificate.
				imap.Settings.SslServerCertificateVerifier = CertificateVerifier.AcceptAll;
				imap.Connect(TestDovecot.Host, TestDovecot.ImapPort, SslMode.Explicit);
				Assert.True(imap.IsSecured);
				imap.Login("rrtest", "rrtest");
				Assert.NotEmpty(imap.GetFolderList());
				imap.Disconnect();
			}
			using (Imap imap = new Imap())
			{
				imap.Timeout = 20000;
				// With the default verifier the same handshake fails with a TlsException, and the
				// client is left disconnected.
				Assert.Throws<TlsException>(() => imap.Connect(TestDovecot.Host, TestDovecot.ImapPort, SslMode.Explicit));
				Assert.False(imap.IsConnected);
			}
		}

		[Fact]
		public void WrongPasswordIsRefusedByTheServer()
		{
			using (Imap imap = new Imap())
			{
				imap.Timeout = 20000;
				imap.Connect(TestDovecot.Host, TestDovecot.ImapPort);
				ImapException ex = Assert.Throws<ImapException>(() => imap.Login("rrtest", "not-the-password"));
				// A refused login comes back with a ProtocolError status and leaves the session
				// unauthenticated.
				Assert.Equal(ImapExceptionStatus.ProtocolError, ex.Status);
				Assert.False(imap.IsAuthenticated);
			}
		}
	}
}
