/*
 * Sign-in request holding a user name, the web app's final redirect URL and an authentication
 * session context, each marked required for data-annotation validation.
 */
using System.ComponentModel.DataAnnotations;

namespace RalviRio.RestApi.Models
{
	internal sealed class Credentials
	{
		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string UserName
		{
			get => username;
			// Trims and lowercases on assignment, so " Alice " is stored as "alice"; null stays
			// null through the ?. operator.
			set => username = value?.Trim().ToLowerInvariant();
		}

		/// <summary>
		/// URL for final redirect of web application
		/// </summary>
		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string WebAppRedirectUrl
		{
			get;
			set;
		}

		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public AuthenticationSessionContext AuthenticationSessionContext
		{
			get;
			set;
		}

		private string username;
	}
}
