/*
 * Carries the OpenID Connect state token, which validation requires to be present.
 */
using System.ComponentModel.DataAnnotations;

namespace RalviRio.RestApi.Models
{
	internal sealed class OpenIDCredentials
	{
		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string OpenIDState
		{
			get;
			set;
		}
	}
}
