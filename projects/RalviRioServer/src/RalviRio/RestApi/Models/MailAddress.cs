/*
 * An email address paired with its optional display name.
 */
namespace RalviRio.RestApi.Models
{
	internal sealed class MailAddress
	{
		public string DisplayName
		{
			get;
			set;
		}

		public string EmailAddress
		{
			get;
			set;
		}
	}
}
