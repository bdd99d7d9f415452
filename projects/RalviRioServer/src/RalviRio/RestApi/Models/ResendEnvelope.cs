/*
 * Request to resend messages: subject, body and recipient of the new envelope plus the
 * MessageIdentifier array naming the messages, each required. Required rejects a null array but
 * lets an empty one through.
 */
using System.ComponentModel.DataAnnotations;

namespace RalviRio.RestApi.Models
{
	internal sealed class ResendEnvelope
	{
		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string Subject
		{
			get;
			set;
		}

		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string Body
		{
			get;
			set;
		}

		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string Recipient
		{
			get;
			set;
		}

		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public MessageIdentifier[] MessageIdentifiers
		{
			get;
			set;
		}
	}
}
