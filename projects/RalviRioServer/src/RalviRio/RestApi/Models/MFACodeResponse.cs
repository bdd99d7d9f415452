using System.ComponentModel.DataAnnotations;

namespace RalviRio.RestApi.Models
{
	internal sealed class MFACodeResponse
	{
		/// <summary>
		/// If requested the service will provide a “Trusted Device Token” to be used for following authentications
		/// </summary>
		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string TrustedDeviceToken
		{
			get;
			set;
		}
	}
}
