/*
 * Password login request; user name and password are required, while the trusted device token may
 * be left unset.
 */
using System.ComponentModel.DataAnnotations;

namespace RalviRio.RestApi.Models
{
	internal sealed class LoginCredentials
	{
		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string UserName
		{
			get => username;
			// Normalizes on assignment, e.g. " Bob " becomes "bob"; null passes through.
			set => username = value?.Trim().ToLowerInvariant();
		}

		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string Password
		{
			get;
			set;
		}

		public string TrustedDeviceToken
		{
			get;
			set;
		}

		private string username;
	}
}
