using System;

namespace RalviRio.RestApi.Models
{
	/// <summary>
	/// The header part of a message as the REST API returns it.
	/// </summary>
	internal interface IMessageHeaderInformation
	{
		MailAddress[] Senders { get; set; }

		MailAddress[] From { get; set; }

		MailAddress[] To { get; set; }

		MailAddress[] Cc { get; set; }

		MailAddress[] Bcc { get; set; }

		DateTime? Date { get; set; }

		string Subject { get; set; }

		int Priority { get; set; }

		MailAttachment[] Attachments { get; set; }
	}
}
