using System;

namespace RalviRio.Common.Types {

	/// <summary>
	/// The key of one archived message (file group id, message id) with its folder and date:
	/// what the server lists (MessageList), what the client deletes, moves and exports.
	/// </summary>
	public class ItemProviderData {
		public int Gid { get; set; }
		public long Mid { get; set; }
		public string Folder { get; set; }
		public DateTime Date { get; set; }
	}
}
