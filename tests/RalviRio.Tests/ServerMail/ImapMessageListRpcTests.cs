using System;
using System.IO;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	/// <summary>
	/// The IMAP listener gets a folder's messages through the session RPC: the UID validity, the UIDs and the next
	/// UID must arrive with the messages, or the IMAP client sees its UIDs change.
	/// </summary>
	public class ImapMessageListRpcTests
	{
		[Fact]
		public void FolderListKeepsItsUidsAcrossTheRpc()
		{
			var list = new ImapMessageList { UniqueIdValidity = 1234, UniqueIdList = new[] { 5, 9 }, NextUniqueId = 10 };
			var date = new DateTime(2024, 2, 29, 13, 5, 0, DateTimeKind.Utc);
			list.Add(new ImapMessage(1, 70, date, 2048) { __UniqueId = 5 });
			list.Add(new ImapMessage(2, 71, date, 100) { __UniqueId = 9 });

			var stream = new MemoryStream();
			ApiSerializer.Write(new BinaryWriter(stream), list);
			stream.Position = 0;
			ImapMessageList back = ApiSerializer.Read<ImapMessageList>(new BinaryReader(stream));

			Assert.Equal(1234, back.UniqueIdValidity);
			Assert.Equal(new[] { 5, 9 }, back.UniqueIdList);
			Assert.Equal(10, back.NextUniqueId);
			Assert.Equal(2, back.Count);
			Assert.Equal(71, back[1].Mid);
			Assert.Equal(9, back[1].__UniqueId);
			Assert.Equal(date, back[0].InternalDate);
		}
	}
}
