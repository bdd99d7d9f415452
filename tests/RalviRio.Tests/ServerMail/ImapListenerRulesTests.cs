/*
 * Checks the IMAP listener's helpers without a running server: modified UTF-7 folder names,
 * MessageSet2 parsing and membership, the mapping between archive folder paths and IMAP names, the
 * splitting of command arguments into ImapResponseList nodes, and the UID numbering of ImapUidMap
 * and UidInfoProvider. The UID checks build their message lists with Messages, so the mids alone
 * decide which UIDs must stay and which must be new.
 */
using System;
using System.IO;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	/// <summary>
	/// Rules of the server's IMAP listener: folder names travel in modified UTF-7 (RFC 3501 5.1.3), and
	/// message sets name the messages a command works on (RFC 3501 9, "sequence-set").
	/// </summary>
	public class ImapListenerRulesTests
	{
		[Theory]
		[InlineData("~peter/mail/\u53f0\u5317/\u65e5\u672c\u8a9e", "~peter/mail/&U,BTFw-/&ZeVnLIqe-")]
		[InlineData("Entw\u00fcrfe", "Entw&APw-rfe")]
		[InlineData("Tom & Jerry", "Tom &- Jerry")]
		public void FolderNamesConvertToAndFromModifiedUtf7(string name, string encoded)
		{
			// Each pair must hold both ways, so encoding and decoding undo each other for these
			// names.
			Assert.Equal(encoded, ImapUtility.ConvertToModUTF7(name));
			Assert.Equal(name, ImapUtility.ConvertFromModUTF7(encoded));
		}

		[Fact]
		public void MalformedModifiedUtf7IsLeftAsItCame()
		{
			// The "&" run has no closing "-", so decoding returns the input unchanged and does not
			// throw.
			Assert.Equal("Inbox &APw", ImapUtility.ConvertFromModUTF7("Inbox &APw"));
		}

		[Fact]
		public void MessageSetListsItsRangesAndFindsMembers()
		{
			// "*" stands for the highest id and is kept as int.MaxValue, as the next line shows.
			MessageSet2 set = new MessageSet2("2,4:6,9:*");

			Assert.Equal("2:2,4:6,9:" + int.MaxValue, set.ToString());
			Assert.False(set.Contains(1));
			Assert.True(set.Contains(2));
			Assert.False(set.Contains(3));
			Assert.True(set.Contains(5));
			Assert.False(set.Contains(7));
			// 100000 lies in 9:*, whose upper end is int.MaxValue.
			Assert.True(set.Contains(100000));
			// asking again for a smaller id starts the search over
			Assert.True(set.Contains(4));
		}

		[Fact]
		public void MessageSetFromIdsJoinsConsecutiveIds()
		{
			// Consecutive ids are joined into runs: 1,2,3 become 1:3, and a lone 10 still prints
			// as 10:10.
			MessageSet2 set = new MessageSet2(new[] { 1, 2, 3, 7, 8, 10 });

			Assert.Equal("1:3,7:8,10:10", set.ToString());
			// ToArray expands the runs back into the ids they came from.
			Assert.Equal(new[] { 1, 2, 3, 7, 8, 10 }, set.ToArray());
		}

		[Theory]
		[InlineData("0")]
		[InlineData("abc")]
		[InlineData("3:x")]
		[InlineData("1,,2")]
		public void InvalidMessageSetIsRefused(string messageSet)
		{
			// Zero, a non-number, a non-numeric range end and an empty item between commas all
			// throw ArgumentException.
			Assert.Throws<ArgumentException>(() => new MessageSet2(messageSet));
		}
		[Fact]
		public void ArchiveFoldersGetImapNamesThatLeadBackToThem()
		{
			// The first part holds a '/' itself and the second a '_'.
			string path = FolderPath.FromPath(new[] { "Projects/2026", "Q_1", "\u00dcber" });

			string imapName = ImapFolderNames.RalviRioFolderToImapFolder(path);

			// '/' and '_' cannot stand in an IMAP name part: they become '_', their UTF-8 bytes follow in braces
			Assert.Equal("Projects_2026 {2F}/Q_1 {5F}/\u00dcber", imapName);
			// The IMAP name must turn back into the same path.
			Assert.Equal(path, ImapFolderNames.ImapFolderToRalviRioFolder(imapName));
		}

		[Fact]
		public void AnArchiveNamedInboxIsKeptApartFromTheImapInbox()
		{
			string imapName = ImapFolderNames.RalviRioFolderToImapFolder("Inbox/Mail");

			// The empty braces mark the first part as an archive folder named Inbox, not the IMAP
			// Inbox.
			Assert.Equal("Inbox {}/Mail", imapName);
			Assert.Equal("Inbox/Mail", ImapFolderNames.ImapFolderToRalviRioFolder(imapName));
			// An empty name part leads to no folder, so the result is null.
			Assert.Null(ImapFolderNames.ImapFolderToRalviRioFolder("Inbox//Mail"));
		}

		[Fact]
		public void CommandArgumentsAreSplitIntoAtomsStringsListsAndLiterals()
		{
			// Literal data travels apart from the command text: "{0}" in the text refers to the
			// first entry of this list.
			var blobs = new System.Collections.Generic.List<byte[]> { System.Text.Encoding.UTF8.GetBytes("p\u00e4ss") };
			var args = new ImapResponseList(
				new ResponseParser("LOGIN \"j\\\"o\\\\e\" {0} NIL (FLAGS BODY.PEEK[HEADER.FIELDS (From Subject)])"),
				blobs, false, System.Text.Encoding.UTF8);

			// Five nodes: the atom, the quoted string, the literal, NIL and the parenthesised
			// list.
			Assert.Equal(5, args.Count);
			Assert.Equal("LOGIN", args.GetStringNode(0));
			// Backslash escapes in a quoted string are removed: \" gives a quote and \\ gives one
			// backslash.
			Assert.Equal("j\"o\\e", args.GetStringNode(1));
			Assert.Equal("p\u00e4ss", args.GetStringNode(2));
			// NIL becomes a null node.
			Assert.Null(args.GetNode(3));
			var items = (ImapResponseList)args.GetNode(4);
			Assert.Equal(2, items.Count);
			Assert.Equal("FLAGS", items.GetStringNode(0));
			// the header field list belongs to the fetch item
			Assert.Equal("BODY.PEEK[HEADER.FIELDS (From Subject)]", items.GetStringNode(1));
		}

		[Theory]
		[InlineData("FETCH 1 (FLAGS")]
		[InlineData("FETCH 1 FLAGS)")]
		[InlineData("LOGIN \"unterminated")]
		public void MalformedCommandArgumentsAreRefused(string command)
		{
			// An unclosed list, a stray closing parenthesis and an unterminated quote are each
			// refused with ImapException.
			Assert.Throws<global::Rebex.Net.ImapException>(() =>
				new ImapResponseList(new ResponseParser(command), new System.Collections.Generic.List<byte[]>(), false, System.Text.Encoding.UTF8));
		}

		private static ImapMessageList Messages(params long[] mids)
		{
			ImapMessageList list = new ImapMessageList();
			foreach (long mid in mids)
			{
				// The second argument is the mid, which the UID tests below follow from list to
				// list.
				list.Add(new ImapMessage(7, mid, new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), 1000 + mid));
			}
			return list;
		}

		[Fact]
		public void MessagesKeepTheirUidsWhenTheMapIsStoredAndReloaded()
		{
			ImapUidMap map = ImapUidMap.CreateNew();
			ImapMessageList first = Messages(100, 200, 300);
			map.Map(first);

			// A new map numbers UIDs from 1 in list order, and the next UID is one past the last.
			Assert.Equal(new[] { 1, 2, 3 }, first.UniqueIdList);
			Assert.Equal(4, first.NextUniqueId);
			Assert.True(first.UniqueIdValidity > 0);

			MemoryStream stream = new MemoryStream();
			// Round trip through a stream: the reloaded map must keep both the UIDs and the
			// validity.
			map.WriteToStream(stream);
			stream.Seek(0, SeekOrigin.Begin);
			ImapUidMap reloaded = ImapUidMap.CreateFromStream(stream);

			// 200 was deleted, 400 arrived; the folder lists them in another order
			ImapMessageList second = Messages(300, 400, 100);
			// Known mids keep their UIDs whatever their position (300 keeps 3, 100 keeps 1), the
			// new 400 gets 4, and the next UID becomes 5.
			reloaded.Map(second);

			Assert.Equal(new[] { 3, 4, 1 }, second.UniqueIdList);
			Assert.Equal(5, second.NextUniqueId);
			Assert.Equal(first.UniqueIdValidity, second.UniqueIdValidity);

			// a UID once given is not given again, even after its message is gone
			ImapMessageList third = Messages(200);
			reloaded.Map(third);
			// 200 had UID 2 before it was left out of the second list, yet it now gets 5, the next
			// unused UID.
			Assert.Equal(new[] { 5 }, third.UniqueIdList);
		}

		[Fact]
		public void UidsOfAFolderSurviveInTheServersUidFile()
		{
			string dir = Path.Combine(Path.GetTempPath(), "rr-uid-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				// One file holds the maps of several folders, told apart by folder name.
				string file = Path.Combine(dir, "Folder-alice.uidl");
				ImapMessageList first = Messages(100, 200);
				UidInfoProvider.ProvideUniqueIdInfo(file, "alice/Inbox", first);
				ImapMessageList other = Messages(500);
				UidInfoProvider.ProvideUniqueIdInfo(file, "alice/Sent", other);

				ImapMessageList again = Messages(200, 300);
				// This call reads what the first call wrote, so mid 200 keeps UID 2 and the new
				// 300 gets 3.
				UidInfoProvider.ProvideUniqueIdInfo(file, "alice/Inbox", again);

				Assert.Equal(new[] { 1, 2 }, first.UniqueIdList);
				Assert.Equal(new[] { 2, 3 }, again.UniqueIdList);
				Assert.Equal(first.UniqueIdValidity, again.UniqueIdValidity);
				// each folder keeps its own numbering
				Assert.Equal(new[] { 1 }, other.UniqueIdList);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void EachNewMapGetsANewUidValidity()
		{
			ImapMessageList a = Messages(1);
			ImapMessageList b = Messages(1);
			ImapUidMap.CreateNew().Map(a);
			ImapUidMap.CreateNew().Map(b);

			// Strictly greater, not just different.
			Assert.True(b.UniqueIdValidity > a.UniqueIdValidity);
		}
	}
}
