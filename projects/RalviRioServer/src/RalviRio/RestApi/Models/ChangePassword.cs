/*
 * Password change request; both the current and the new password are required, and a missing one
 * yields the localized SR.RequiredField message.
 */
using System.ComponentModel.DataAnnotations;

namespace RalviRio.RestApi.Models
{
	internal sealed class ChangePassword
	{
		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string CurrentPassword
		{
			get;
			set;
		}

		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string NewPassword
		{
			get;
			set;
		}
	}
}
