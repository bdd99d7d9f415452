/*
 * Starts the program's IMAP listener on a free loopback port against a service that sits behind
 * the licence check, using a freshly installed certificate, and reads it with MailKit. Both tests
 * change EndpointImap and TlsCertificateThumbprint on the shared ServerConfiguration.Instance, so
 * each saves the old values first and puts them back in its finally block, where it also removes
 * the certificate. The listener is started by reflection: the private serviceInstance field is set
 * to the service, then InternalStartImapServer is invoked. The listener binds on its own thread,
 * so each test waits for the port before using it.
 */
extern alias server;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using RalviRio.Common.Types;
using RalviRio.Tests.Server;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	using MailKit;
	using MailKit.Net.Imap;
	using MailKit.Search;
	using MailKit.Security;

	/// <summary>
	/// The server's IMAP listener as WindowsService.InternalStartImapServer starts it (EndpointImap, the configured
	/// certificate from the machine store), behind the licence check, read by an IMAP client (MailKit).
	/// </summary>
	[Collection("EmbeddedFirebird")]
	public class ImapListenerClientTests
	{
		/// <summary>
		/// Single has no Date header and carries an 8bit non-ASCII character, so the listener must
		/// hand back its UTF-8 bytes unchanged.
		/// </summary>
		const string Single = "From: ann@example.org\r\nSubject: Single hello\r\nMIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\n" +
			"Content-Transfer-Encoding: 8bit\r\n\r\nHello B\u00f6b,\r\nsingle part body.\r\n";
		/// <summary>
		/// Multi has two parts, the second base64-encoded, so BODYSTRUCTURE must list both and
		/// section "2" must come back still encoded.
		/// </summary>
		const string Multi = "From: ann@example.org\r\nSubject: Multi report\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
			"--b1\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\nSee the attachment.\r\n--b1\r\nContent-Type: application/octet-stream; name=\"a.bin\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n\r\nAAECAwQFBgcICQ==\r\n--b1--\r\n";
		/// <summary>
		/// Dated is the only message with a Date header, and the SENTON search below depends on
		/// that.
		/// </summary>
		const string Dated = "From: ann@example.org\r\nDate: Tue, 01 Dec 2026 10:00:00 +0000\r\nSubject: Dated note\r\n\r\nSent on the first.\r\n";

		/// <summary>
		/// Casts to MemoryStream, so any other stream type would throw InvalidCastException;
		/// decodes as UTF-8 so the non-ASCII text compares equal.
		/// </summary>
		static string Text(Stream stream) => Encoding.UTF8.GetString(((MemoryStream)stream).ToArray());

		/// <summary>The lines about IMAP that the program logged after the given length of its log (the listener's start errors).</summary>
		static string LogSince(string log, long length)
		{
			// ReadWrite sharing lets the file open while the running program still holds it for
			// writing.
			using (var file = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				// Skips what the log held before the test began, so only this run's lines show.
				file.Seek(length, SeekOrigin.Begin);
				// Joins the lines with " | " so they fit into one assertion message.
				return string.Join(" | ", new StreamReader(file).ReadToEnd().Split('\n').Where(line => line.Contains("Imap")));
			}
		}

		[Fact]
		public void AnImapClientReadsTheArchiveOverStartTls()
		{
			// Installed into the machine store with its key, and removed again in finally.
			var certificate = RalviRio.Tests.LetsEncrypt.CertificateRenewalTests.InstallWithKey("localhost", 1, out var key);
			string log = Path.Combine(RalviRio.Core.MSEnv.LogDir, RalviRio.Core.MSEnv.AppName + ".log");
			// 0 when there is no log yet, so LogSince then reads from the start.
			long logLength = File.Exists(log) ? new FileInfo(log).Length : 0;
			ServerConfiguration configuration = ServerConfiguration.Instance;
			EndpointConfiguration endpoint = configuration.EndpointImap;
			string thumbprint = configuration.TlsCertificateThumbprint;
			try
			{
				using (var behindCheck = new ServiceBehindLicenceCheck())
				{
					foreach (string message in new[] { Single, Multi })
						behindCheck.Store.MessageArchive(null, new MemoryStream(Encoding.UTF8.GetBytes(message)), new[] { new ArchiveJob { Folder = "admin/Inbox", DateUtc = DateTime.UtcNow } }, null);
					DateTime first = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
					// Dated's delivery date is the same moment as its Date header, so both the
					// SINCE search (delivery date) and the SENTON search (header date) find it by
					// the same day.
					behindCheck.Store.MessageArchive(null, new MemoryStream(Encoding.UTF8.GetBytes(Dated)), new[] { new ArchiveJob { Folder = "admin/Inbox", DateUtc = first } }, null);
					// "admin/Notes" is as long as "admin/Inbox": its child's '/' stands where a child of the Inbox would have its own
					behindCheck.Store.MessageArchive(null, new MemoryStream(Encoding.UTF8.GetBytes(Dated)), new[] { new ArchiveJob { Folder = "admin/Notes/2026", DateUtc = first } }, null);
					// A free port keeps runs from clashing, and Host puts the listener on
					// loopback.
					configuration.EndpointImap = new EndpointConfiguration(true, TestHttp.FreePort()) { Host = "127.0.0.1" };
					configuration.TlsCertificateThumbprint = certificate.Thumbprint;
					var service = new server::RalviRio.Server.WindowsService();
					// Gives the WindowsService the licence-checked service that holds the archived
					// messages, before the start method runs.
					typeof(server::RalviRio.Server.WindowsService).GetField("serviceInstance", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, behindCheck.Service);
					typeof(server::RalviRio.Server.WindowsService).GetMethod("InternalStartImapServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);

					using (var client = new ImapClient())
					{
						// Accepts the server certificate only when its SHA-1 hash matches the
						// thumbprint of the certificate installed above.
						client.ServerCertificateValidationCallback = (sender, cert, chain, errors) => cert.GetCertHashString() == certificate.Thumbprint;
						// the listener binds its port on a thread of its own: the client tries until it listens
						for (int attempt = 1; ; attempt++)
						{
							try
							{
								// With StartTls the client connects in plain text and upgrades to
								// TLS before it authenticates.
								client.Connect("127.0.0.1", configuration.EndpointImap.GetEffectivePort(), SecureSocketOptions.StartTls);
								break;
							}
							catch (System.Net.Sockets.SocketException refused) when (attempt < 100)
							{
								// At most 99 tries about 100 ms apart, roughly ten seconds in all;
								// the last one fails with the listener's logged start errors
								// instead of a bare refusal.
								if (attempt == 99)
									Assert.Fail(refused.Message + "; the listener's start: " + LogSince(log, logLength));
								Thread.Sleep(100);
							}
						}
						// A wrong password must be refused while the connection stays open for the
						// right one.
						Assert.Throws<AuthenticationException>(() => client.Authenticate("admin", "wrong"));
						client.Authenticate("admin", "admin");
						var folders = client.GetFolders(client.PersonalNamespaces[0]);
						Assert.Contains("admin/Inbox", folders.Select(f => f.FullName));
						// The Inbox must show no children even though admin/Notes/2026 exists,
						// which is the case described above.
						Assert.False(folders.Single(f => f.FullName == "admin/Inbox").Attributes.HasFlag(FolderAttributes.HasChildren));
						IMailFolder inbox = client.GetFolder("admin/Inbox");
						inbox.Open(FolderAccess.ReadOnly);
						// Single() also checks that each subject matches exactly one message.
						UniqueId multi = inbox.Search(SearchQuery.SubjectContains("Multi")).Single();
						UniqueId single = inbox.Search(SearchQuery.SubjectContains("Single")).Single();
						UniqueId dated = inbox.Search(SearchQuery.SubjectContains("Dated")).Single();
						// SINCE and SENTON take the whole given day (RFC 3501 6.4.4)
						Assert.Contains(dated, inbox.Search(SearchQuery.DeliveredAfter(first.Date)));
						// The following day excludes it, so the match above comes from the day and
						// not from the time of day.
						Assert.DoesNotContain(dated, inbox.Search(SearchQuery.DeliveredAfter(first.Date.AddDays(1))));
						// Only Dated comes back, because Single and Multi carry no Date header.
						Assert.Equal(new[] { dated }, inbox.Search(SearchQuery.SentOn(first.Date)));

						// Whole messages come back byte for byte, the 8bit body included.
						Assert.Equal(Single, Text(inbox.GetStream(single)));
						Assert.Equal(Multi, Text(inbox.GetStream(multi)));
						// Section "1" of a single-part message is its body without the header.
						Assert.Equal("Hello B\u00f6b,\r\nsingle part body.\r\n", Text(inbox.GetStream(single, "1")));
						// Only the requested field comes back, followed by the blank line that
						// ends a header block.
						Assert.Equal("Subject: Single hello\r\n\r\n", Text(inbox.GetStream(single, "HEADER.FIELDS (SUBJECT)")));
						var structures = inbox.Fetch(new[] { single, multi }, MessageSummaryItems.BodyStructure | MessageSummaryItems.UniqueId);
						var text = (BodyPartText)structures.Single(s => s.UniqueId == single).Body;
						Assert.Equal(("text/plain", "utf-8"), (text.ContentType.MimeType, text.ContentType.Charset));
						// Compared ignoring case, since the encoding token may come back in either
						// case.
						Assert.Equal("8bit", text.ContentTransferEncoding, StringComparer.OrdinalIgnoreCase);
						var mixed = (BodyPartMultipart)structures.Single(s => s.UniqueId == multi).Body;
						Assert.Equal(new[] { "text/plain", "application/octet-stream" }, mixed.BodyParts.Select(p => p.ContentType.MimeType));
						// The attachment comes back as stored, still base64-encoded.
						Assert.Equal("AAECAwQFBgcICQ==", Text(inbox.GetStream(multi, "2")));
						client.Disconnect(true);
					}
				}
			}
			finally
			{
				// Puts back the shared configuration even when an assertion failed.
				configuration.EndpointImap = endpoint;
				configuration.TlsCertificateThumbprint = thumbprint;
				RalviRio.Tests.LetsEncrypt.CertificateRenewalTests.Uninstall(certificate, key);
			}
		}

		[Fact]
		public void StoppingTheServiceFreesTheImapPort()
		{
			var certificate = RalviRio.Tests.LetsEncrypt.CertificateRenewalTests.InstallWithKey("localhost", 1, out var key);
			ServerConfiguration configuration = ServerConfiguration.Instance;
			EndpointConfiguration endpoint = configuration.EndpointImap;
			string thumbprint = configuration.TlsCertificateThumbprint;
			try
			{
				using (var behindCheck = new ServiceBehindLicenceCheck())
				{
					var imap = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, TestHttp.FreePort());
					// Reads the machine's active TCP listeners, so it sees the port itself rather
					// than the service's state.
					Func<bool> listening = () => System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Contains(imap);
					configuration.EndpointImap = new EndpointConfiguration(true, imap.Port) { Host = "127.0.0.1" };
					configuration.TlsCertificateThumbprint = certificate.Thumbprint;
					var service = new server::RalviRio.Server.WindowsService();
					FieldInfo instance = typeof(server::RalviRio.Server.WindowsService).GetField("serviceInstance", BindingFlags.NonPublic | BindingFlags.Instance);
					instance.SetValue(service, behindCheck.Service);
					typeof(server::RalviRio.Server.WindowsService).GetMethod("InternalStartImapServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
					// Polls up to 100 times at 100 ms until the listener's thread has bound the
					// port.
					for (int attempt = 0; !listening() && attempt < 100; attempt++)
						Thread.Sleep(100);
					Assert.True(listening());
					instance.SetValue(service, null); // the service stays behindCheck's to dispose
					// Stop must release the port before it returns, because the next line checks
					// it at once.
					service.Stop();
					Assert.False(listening());
				}
			}
			finally
			{
				configuration.EndpointImap = endpoint;
				configuration.TlsCertificateThumbprint = thumbprint;
				RalviRio.Tests.LetsEncrypt.CertificateRenewalTests.Uninstall(certificate, key);
			}
		}
	}
}
