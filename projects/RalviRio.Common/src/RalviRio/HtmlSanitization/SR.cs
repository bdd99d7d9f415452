namespace RalviRio.HtmlSanitization
{
	/// <summary>
	/// Field names of the printed message header (client's print view, web access) (the resource file is not in the
	/// first commit; each text is its key made readable).
	/// </summary>
	public static class SR
	{
		public static string MsgFieldFrom
		{
			get { return "From"; }
		}

		public static string MsgFieldSent
		{
			get { return "Sent"; }
		}

		public static string MsgFieldTo
		{
			get { return "To"; }
		}

		public static string MsgFieldCc
		{
			get { return "Cc"; }
		}

		public static string MsgFieldBcc
		{
			get { return "Bcc"; }
		}

		public static string MsgFieldArchived
		{
			get { return "Archived"; }
		}

		public static string MsgFieldFolder
		{
			get { return "Folder"; }
		}

		public static string MsgFieldAttachments
		{
			get { return "Attachments"; }
		}
	}
}
