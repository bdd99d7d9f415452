/// <summary>
/// A sign-in name as the mail servers' connectors take it apart: "user" (UserNameOnly), "user@domain"
/// (UserPrincipalName, the whole address is the user name), "DOMAIN\user" (NT4Account) and "DOMAIN\user\mailbox"
/// (DomainUserNameMailbox: the user opens another mailbox).
/// </summary>
internal sealed class UserDescriptor
{
    private UserDescriptor(LoginNameFormat type, string domain, string userName, string mailbox)
    {
        Type = type;
        Domain = domain;
        UserName = userName;
        Mailbox = mailbox;
    }

    public LoginNameFormat Type { get; }

    public string Domain { get; }

    public string UserName { get; }

    public string Mailbox { get; }

    public static UserDescriptor Parse(string text)
    {
        text = TextNormalizer.Normalize(text);
        if (text == null)
            return new UserDescriptor(LoginNameFormat.None, null, null, null);
        string[] parts = text.Split('\\');
        switch (parts.Length)
        {
            case 1:
                return new UserDescriptor(text.Contains("@") ? LoginNameFormat.UserPrincipalName : LoginNameFormat.UserNameOnly, null, text, null);
            case 2:
                return new UserDescriptor(LoginNameFormat.NT4Account, parts[0], parts[1], null);
            default:
                return new UserDescriptor(LoginNameFormat.DomainUserNameMailbox, parts[0], parts[1], string.Join("\\", parts, 2, parts.Length - 2));
        }
    }
}
