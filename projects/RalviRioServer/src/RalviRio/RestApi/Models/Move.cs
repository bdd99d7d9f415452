/*
 * Rename request holding an old and a new name; both are required and a missing one yields the
 * localized SR.RequiredField message.
 */
using System.ComponentModel.DataAnnotations;

namespace RalviRio.RestApi.Models
{
	internal sealed class Move
	{
		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string OldName
		{
			get;
			set;
		}

		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string NewName
		{
			get;
			set;
		}
	}
}
