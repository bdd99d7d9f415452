/*
 * Request carrying a multi-factor code and whether a trusted device token should be issued.
 */
using System.ComponentModel.DataAnnotations;

namespace RalviRio.RestApi.Models
{
	internal sealed class MFACodeRequest
	{
		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string Code
		{
			get;
			set;
		}

		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public bool RequestTrustedDeviceToken
		{
			get;
			set;
		}
	}
}
