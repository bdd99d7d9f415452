/*
 * Read-only contract giving a mail address's display name and email address.
 */
namespace RalviRio.Common.Mail;

public interface IMailAddress
{
    string DisplayName { get; }
    string EmailAddress { get; }
}
#nullable restore
