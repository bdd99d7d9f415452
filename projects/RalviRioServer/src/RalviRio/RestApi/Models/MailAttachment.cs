namespace RalviRio.RestApi.Models
{
	internal sealed class MailAttachment
	{
		public string FileName
		{
			get;
			set;
		}

		/// <summary>
		/// In case the attachment is embedded
		/// </summary>
		public string ContentID
		{
			get;
			set;
		}

		/// <summary>
		/// E.g. "text/plain; charset=us-ascii"
		/// </summary>
		public string ContentType
		{
			get;
			set;
		}

		public string DownloadIdentifier
		{
			get;
			set;
		}
	}
}
