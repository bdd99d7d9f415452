using System;

namespace RalviRio.RestApi.Models
{
	internal sealed class MessageWithHtmlBody : IMessageHeaderInformation, IMessageHtmlBody
	{
		#region Fields of Interface IMessageHeaderInformation
		/// <summary>
		/// The “sender” is the current vendor – note that a “sender” can have all address types attached to them at the same time
		/// </summary>
		public MailAddress[] Senders
		{
			get;
			set;
		}

		public MailAddress[] From
		{
			get;
			set;
		}

		public MailAddress[] To
		{
			get;
			set;
		}

		public MailAddress[] Cc
		{
			get;
			set;
		}

		public MailAddress[] Bcc
		{
			get;
			set;
		}

		/// <summary>
		/// Date ofthe item (received/send date for mails,appointment date for date etc.)
		/// </summary>
		public DateTime? Date
		{
			get;
			set;
		}

		public string Subject
		{
			get;
			set;
		}

		public int Priority
		{
			get;
			set;
		}

		public MailAttachment[] Attachments
		{
			get;
			set;
		}
		#endregion

		public string HtmlBody
		{
			get;
			set;
		}
	}
}
