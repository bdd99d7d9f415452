using System;

namespace RalviRio.Common.Types {

	/// <summary>
	/// One message found by a search (IRalviRioApi.MessageSearch*): its key in the archive (file group id, message id),
	/// its folder and what the message list shows of it.
	/// </summary>
	public class SearchResultItem {
		public int Gid { get; set; }
		public long Mid { get; set; }
		public string Folder { get; set; }
		public DateTime Date { get; set; }
		public MessageFlags Flags { get; set; }
		public string FromOrTo { get; set; }
		public string Subject { get; set; }
	}
}
