/*
 * Reads users and groups from a Microsoft Graph tenant and turns them into DirectoryUser and
 * DirectoryGroup records, with subclasses supplying the endpoints, scope and property keys.
 * GetUserList either lists every user or expands configured groups recursively. Both paths apply
 * the same mailbox and enabled-account filters and keep one entry per lowercase user principal
 * name. Every Graph query runs through ExecuteRequestWithRetry, which creates the shared client
 * lazily and rebuilds it after certain certificate key-set failures. Each query blocks while it
 * follows NextPageRequest links until every page has been read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Microsoft.Graph;
using Microsoft.Graph.Auth;
using Microsoft.Identity.Client;
using RalviRio.Common.Interfaces;
using RalviRio.Storage.DirectoryServices;

/// <summary>
/// Subclasses supply the Graph base URL, token scope, authority and the names of the connector
/// properties that are read. An instance caches one GraphServiceClient across all queries.
/// </summary>
abstract class Office365DirectoryReader
{
    private const int KeysetDoesNotExistHResult = unchecked((int)0x80090016); // Win32: NTE_BAD_KEYSET
    private const int KeysetAsRegisteredIsInvalidHResult = unchecked((int)0x8009001A); // NTE_KEYSET_ENTRY_BAD
    /// <summary>
    /// The counter is incremented before this limit is checked, so a call makes up to four
    /// attempts: the fourth consecutive key-set failure makes retries equal 4, which is above 3,
    /// and the exception is rethrown.
    /// </summary>
    private const int MaxRetries = 3;

    private readonly ConnectorProperties prop;
    private readonly ServiceCredential credential;
    /// <summary>
    /// Null until the first query and reset to null after a key-set failure, so the next pass calls
    /// GetClient again.
    /// </summary>
    private GraphServiceClient client;

    protected abstract string GraphApiBaseUrl { get; }
    protected abstract string GraphApiScope { get; }
    protected abstract string AuthorityBaseUrl { get; }
    /// <summary>
    /// These three members return property keys that are looked up in prop, not the property values
    /// themselves.
    /// </summary>
    protected abstract string GlobalPropertyOffice365LicensedExchangeOnlineOnly { get; }
    protected abstract string GlobalPropertyOffice365EnabledOnly { get; }
    protected abstract string GlobalPropertyOffice365Groups { get; }


    protected Office365DirectoryReader(ConnectorProperties prop, ServiceCredential credential)
    {
        this.prop = prop;
        this.credential = credential;
    }

    /// <summary>
    /// The groups property is a comma-separated list of group display names, for example
    /// "Sales,Support". If the split yields no entries, or the property is missing, every user in
    /// the tenant is read instead.
    /// </summary>
    protected List<DirectoryUser> GetUserList()
    {
        var syncGroups = new List<string>(StringNormalizer.SafeSplit(prop.ReadString(GlobalPropertyOffice365Groups) ?? string.Empty, ','));
        if (syncGroups.Count > 0)
        {
            return GetFilteredUsers(syncGroups);
        }
        return GetAllUsers();
    }

    /// <summary>
    /// Lists all groups with name and description only, then sorts them by DirectoryGroup's own
    /// ordering.
    /// </summary>
    protected DirectoryGroup[] GetGroups()
    {
        var result = new List<DirectoryGroup>();
        foreach (var group in GetGroupsWithRetry())
        {
            var item = new DirectoryGroup()
            {
                Name = group.DisplayName,
                Description = group.Description
            };

            result.Add(item);
        }
        result.Sort();
        return result.ToArray();
    }

    private List<DirectoryUser> GetAllUsers()
    {
        // When the properties are unset, disabled accounts are kept but users without an Exchange
        // mailbox are dropped.
        var enabledOnly = prop.ReadBoolean(GlobalPropertyOffice365EnabledOnly) ?? false;
        var licensedExchangeOnlineOnly = prop.ReadBoolean(GlobalPropertyOffice365LicensedExchangeOnlineOnly) ?? true;

        var result = new List<DirectoryUser>();
        foreach (var user in GetUsers())
        {
            if (licensedExchangeOnlineOnly && !HasExchangeMailbox(user))
            {
                continue;
            }

            // AccountEnabled is nullable, so a null value counts as disabled when this filter is
            // on.
            if (enabledOnly && user.AccountEnabled != true)
            {
                continue;
            }

            if (result.FirstOrDefault(x => x.UserName == user.UserPrincipalName.ToLowerInvariant()) == null)
            {
                var item = new DirectoryUser()
                {
                    UserName = user.UserPrincipalName.ToLowerInvariant(),
                    FullName = user.DisplayName,
                    SmtpAddresses = BuildSmtpAddresses(user.Mail, user.OtherMails, user.ProxyAddresses)
                };

                result.Add(item);
            }
        }

        return result;
    }

    /// <summary>
    /// A user who belongs to several configured groups, directly or through nesting, is emitted
    /// once. Group names are resolved to ids before any members are read, so an unknown name fails
    /// before any member requests are made.
    /// </summary>
    private List<DirectoryUser> GetFilteredUsers(List<string> syncGroups)
    {
        var enabledOnly = prop.ReadBoolean(GlobalPropertyOffice365EnabledOnly) ?? false;
        var licensedExchangeOnlineOnly = prop.ReadBoolean(GlobalPropertyOffice365LicensedExchangeOnlineOnly) ?? true;

        var result = new List<DirectoryUser>();

        foreach (var groupId in GetGroupsToSynchronize(syncGroups))
        {
            foreach (var user in GetUsersInGroup(groupId, true))
            {
                if (licensedExchangeOnlineOnly && !HasExchangeMailbox(user))
                {
                    continue;
                }

                if (enabledOnly && user.AccountEnabled != true)
                {
                    continue;
                }

                if (result.FirstOrDefault(x => x.UserName == user.UserPrincipalName.ToLowerInvariant()) == null)
                {
                    var item = new DirectoryUser()
                    {
                        UserName = user.UserPrincipalName.ToLowerInvariant(),
                        FullName = user.DisplayName,
                        SmtpAddresses = BuildSmtpAddresses(user.Mail, user.OtherMails, user.ProxyAddresses)
                    };

                    result.Add(item);
                }
            }
        }

        return result;

    }

    /// <summary>
    /// Matching on display name is exact and case-sensitive. If two groups share a name, the first
    /// one returned by Graph is used.
    /// </summary>
    private List<string> GetGroupsToSynchronize(List<string> syncGroups)
    {
        if (syncGroups == null || syncGroups.Count == 0)
        {
            throw new InvalidOperationException("Method must not be used with empty syncGroups");
        }

        var result = new List<string>();

        // The full group list is fetched once and then searched for every configured name.
        var allGroups = GetGroupsWithRetry();
        foreach (var syncGroup in syncGroups)
        {
            var group = allGroups.FirstOrDefault(g => g.DisplayName == syncGroup);
            if (group != null)
            {
                result.Add(group.Id);
            }
            else
            {
                throw new ServerException(StringResources.Office365GroupNotFound(syncGroup));
            }
        }
        return result;
    }

    /// <summary>
    /// Every page is collected inside the retried delegate, so a retry restarts paging from the
    /// first page.
    /// </summary>
    private IEnumerable<Group> GetGroupsWithRetry()
    {
        return ExecuteRequestWithRetry(
            graphClient =>
            {
                var result = new List<Group>();

                var request = graphClient.Groups.Request();

                do
                {
                    // Blocks the calling thread until the page arrives.
                    var nextPage = AsyncHelper.RunSyncContextFree(request.GetAsync());
                    result.AddRange(nextPage);

                    request = nextPage.NextPageRequest;
                }
                while (request != null);

                return result;
            });
    }

    private IEnumerable<User> GetUsersInGroup(string groupId, bool recurse)
    {
        // Users reached through several nested groups may be added more than once here;
        // GetFilteredUsers removes repeats by UPN afterwards.
        var result = new HashSet<User>();
        var visitedGroups = new HashSet<string>();
        GetMembersInGroupRecurse(groupId, visitedGroups, result, recurse);
        return result;
    }

    private void GetMembersInGroupRecurse(string groupId, HashSet<string> visitedGroups, HashSet<User> users, bool recurse)
    {
        // visitedGroups stops cycles and repeated visits. If A contains B and B contains A, then A
        // and B are each read once, and the second visit to A returns at once.
        if (!visitedGroups.Add(groupId))
        {
            return;
        }

        var members = ExecuteRequestWithRetry(
            graphClient =>
            {
                var result = new List<DirectoryObject>();

                // The id field is selected so that nested group members carry the id used for
                // recursion.
                var request = graphClient.Groups[groupId].Members.Request()
                    .Select("id,userPrincipalName,assignedPlans,accountEnabled,displayName,mail,otherMails,proxyAddresses");

                do
                {
                    var nextPage = AsyncHelper.RunSyncContextFree(request.GetAsync());
                    // Members that are neither users nor groups are dropped.
                    result.AddRange(nextPage.Where(x => x is User || x is Group));

                    request = nextPage.NextPageRequest;
                }
                while (request != null);

                return result;
            });

        var groupsToProcess = new HashSet<string>();
        foreach (var member in members)
        {
            if (recurse && member is Group group)
            {
                groupsToProcess.Add(group.Id);
            }

            if (member is User user)
            {
                users.Add(user);
            }

        }

        // Nested groups are read only after all members of the current group have been collected.
        if (recurse && groupsToProcess.Count > 0)
        {
            foreach (var group in groupsToProcess)
            {
                GetMembersInGroupRecurse(group, visitedGroups, users, true);
            }
        }
    }

    private IEnumerable<User> GetUsers()
    {
        return ExecuteRequestWithRetry(
            graphClient =>
            {
                var result = new List<User>();

                var request = graphClient.Users.Request()
                    .Select("userPrincipalName,assignedPlans,accountEnabled,displayName,mail,otherMails,proxyAddresses");

                do
                {
                    var nextPage = AsyncHelper.RunSyncContextFree(request.GetAsync());
                    result.AddRange(nextPage);

                    request = nextPage.NextPageRequest;
                }
                while (request != null);

                return result;
            });
    }

    /// <summary>
    /// Only the two key-set error codes are retried. An MSAL service error is rewrapped as a
    /// ServerException carrying its message, and any other Graph error is rethrown unchanged.
    /// </summary>
    private IEnumerable<T> ExecuteRequestWithRetry<T>(Func<GraphServiceClient, IEnumerable<T>> func)
    {
        int retries = 0;

        while (true)
        {
            try
            {
                if (client == null)
                {
                    client = GetClient(credential);
                }
                return func(client);
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                if (ex.InnerException is Microsoft.Graph.Auth.AuthenticationException authEx
                    && authEx.InnerException is System.Security.Cryptography.CryptographicException cryptoEx
                    && (cryptoEx.HResult == KeysetDoesNotExistHResult || cryptoEx.HResult == KeysetAsRegisteredIsInvalidHResult))
                {
                    retries++;
                    if (retries > MaxRetries)
                    {
                        throw;
                    }
                    // Dropping the client forces a new confidential client application, with the
                    // certificate loaded again, on the next pass.
                    client = null;
                    continue;
                }

                if (ex.InnerException is Microsoft.Graph.Auth.AuthenticationException authException && authException.InnerException is MsalServiceException serviceException)
                {
                    // Keeps the original stack trace on ex before it becomes the inner exception.
                    ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
                    throw new ServerException(serviceException.Message, ex);
                }
                throw;
            }
        }
    }

    private string[] BuildSmtpAddresses(string mail, IEnumerable<string> otherMails, IEnumerable<string> proxyAddresses)
    {
        var result = new List<string>();

        // First process proxy addresses, to rely on Graph API to split them into the expected categories
        if (proxyAddresses != null)
        {
            // The case-insensitive prefix picks up both primary and secondary SMTP entries and
            // skips every other proxy address type.
            var smtpAliases = proxyAddresses.Where(pa => pa.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase));
            foreach (var proxyAddress in smtpAliases)
            {
                string normalized = StringNormalizer.Normalize(proxyAddress.Substring("smtp:".Length).ToLowerInvariant());
                if (normalized != null && !result.Contains(normalized))
                {
                    // The case-sensitive uppercase prefix marks the primary address, so it moves
                    // to the front. A later uppercase entry would push an earlier one back to
                    // second place.
                    if (proxyAddress.StartsWith("SMTP:", StringComparison.Ordinal))
                    {
                        result.Insert(0, normalized);
                    }
                    else
                    {
                        result.Add(normalized);
                    }
                }
            }
        }

        // Add 'mail' attribute (returned by Graph API 'mail' field) as lowercase to set of SMTP addresses
        mail = StringNormalizer.Normalize(mail);
        if (mail != null)
        {
            string lower = mail.ToLowerInvariant();
            if (!result.Contains(lower))
            {
                result.Add(lower);
            }
        }

        // Add 'otherMails' attribute (returned by Graph API 'otherMails' field) as lowercase to set of SMTP addresses
        if (otherMails != null)
        {
            var otherMailsLowercase = otherMails.Select(om => StringNormalizer.Normalize(om.ToLowerInvariant()));
            foreach (var om in otherMailsLowercase)
            {
                if (om != null && !result.Contains(om))
                {
                    result.Add(om);
                }
            }
        }

        // Returns null rather than an empty array when no address is found.
        return result.Count > 0 ? result.ToArray() : null;
    }

    /// <summary>
    /// The authority is the base URL with trailing slashes trimmed plus the tenant id, so a base of
    /// "B/" and tenant "t1" give "B/t1". The application authenticates with the certificate from
    /// the credential settings.
    /// </summary>
    private GraphServiceClient GetClient(ServiceCredential credential)
    {
        var applicationInfo = credential.SettingAs<AzureCredentialSettings>();

        var client = new GraphServiceClient(
            new ClientCredentialProvider(
                ConfidentialClientApplicationBuilder.Create(applicationInfo.ApplicationId)
                .WithAuthority($"{AuthorityBaseUrl.TrimEnd('/')}/{applicationInfo.TenantId}", true)
                .WithTenantId(applicationInfo.TenantId)
                .WithCertificate(applicationInfo.Certificate)
                .Build(),
                GraphApiScope
            )
        );

        // Redirects requests to the Graph endpoint the subclass supplies.
        client.BaseUrl = GraphApiBaseUrl;

        return client;
    }

    /// <summary>
    /// True when any assigned plan has service "exchange" and capability status "enabled", both
    /// compared case-insensitively. A user with no assigned plans counts as having no mailbox.
    /// </summary>
    private bool HasExchangeMailbox(User user)
    {
        if (user.AssignedPlans != null)
        {
            return user.AssignedPlans.Any(p => p.Service.ToLowerInvariant() == "exchange" && p.CapabilityStatus.ToLowerInvariant() == "enabled");
        }
        return false;
    }
}
