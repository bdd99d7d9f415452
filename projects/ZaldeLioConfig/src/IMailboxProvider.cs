using Microsoft.Exchange.WebServices.Data;
using Rebex.Net;
using Rebex.Security.Certificates;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

internal interface IMailboxProvider : IServerConnectionSettings
{
    /// <summary>
    /// Gets the type of this credentials object in the RalviRio context.
    /// </summary>
    ProviderType MailboxType { get; }

    IImapAuthentication CreateAuthentication();
}
