/*
 * A mail address copied out of a message (the search index keeps the senders and recipients).
 */
namespace RalviRio.Common.Mail
{
    public sealed class MailAddress2 : IMailAddress
    {
        public string DisplayName { get; set; }

        public string EmailAddress { get; set; }
    }
}
