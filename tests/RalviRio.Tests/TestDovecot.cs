using System;
using Rebex.Net;

namespace RalviRio.Tests
{
	/// <summary>
	/// The dovecot that .ci/services/dovecot.sh starts on localhost (account rrtest/rrtest; RR_IMAP_HOST, RR_IMAP_PORT
	/// point elsewhere), as the mail tests reach it.
	/// </summary>
	internal static class TestDovecot
	{
		public static string Host { get { return Environment.GetEnvironmentVariable("RR_IMAP_HOST") ?? "127.0.0.1"; } }

		public static int ImapPort { get { return int.Parse(Environment.GetEnvironmentVariable("RR_IMAP_PORT") ?? "143"); } }

		/// <summary>The in-tree IMAP client, signed in as rrtest.</summary>
		public static Imap ConnectImap()
		{
			Imap imap = new Imap();
			imap.Timeout = 20000;
			imap.Connect(Host, ImapPort);
			imap.Login("rrtest", "rrtest");
			return imap;
		}
	}
}
