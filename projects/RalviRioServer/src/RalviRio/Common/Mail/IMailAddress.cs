/*
 * A mail address made of a display name and an email address.
 */
namespace RalviRio.Common.Mail
{
	internal interface IMailAddress
	{
		string DisplayName { get; }
		string EmailAddress { get; }
	}
}
