/*
 * Reads users and groups from a Microsoft Graph tenant and turns them into DirectoryUser and
 * DirectoryGroup records for the directory service. GetUserList builds the user list in one of two
 * ways: from every tenant user, or from the transitive members of named groups. Each user is
 * filtered by Exchange plan and enabled state, deduplicated by lowercased principal name, and can
 * be extended with mail-enabled Microsoft 365 groups treated as users. Every Graph call goes
 * through ExecuteRequestWithRetryAsync. That method creates the shared GraphServiceClient lazily
 * from the certificate credential and throws it away on certain keyset errors so the next attempt
 * builds a new one. Each fetch pages through all results and buffers them in a list before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Azure.Identity;
using RalviRio.Common.Interfaces;
using RalviRio.DataStructures;
using RalviRio.Storage.DirectoryServices;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item;
using Microsoft.Identity.Client;

abstract class Office365Directory
{
    /// <summary>
    /// Subclasses supply the Graph and authority endpoints, the Graph scope, and the PropertyBag
    /// keys for the sync options read below.
    /// </summary>
    protected abstract string GraphApiBaseUrl { get; }
    protected abstract string GraphApiScope { get; }
    protected abstract string AuthorityBaseUrl { get; }
    protected abstract string GlobalPropertyOffice365LicensedExchangeOnlineOnly { get; }
    protected abstract string GlobalPropertyOffice365EnabledOnly { get; }
    protected abstract string GlobalPropertyOffice365Groups { get; }
    protected abstract string GlobalPropertyOffice365SyncMicrosoft365Groups { get; }
 
    /// <summary>
    /// Limits the fields Graph returns for users. HasExchangeMailbox and BuildSmtpAddresses depend
    /// on assignedPlans, mail, otherMails and proxyAddresses being listed here.
    /// </summary>
    private readonly string[] userProperties = {
        "id",
        "userPrincipalName",
        "assignedPlans",
        "accountEnabled",
        "displayName",
        "mail",
        "otherMails",
        "proxyAddresses"
    };

    /// <summary>
    /// Used only by the Microsoft 365 group query. Description is not selected there, so it is
    /// absent on those groups.
    /// </summary>
    private static readonly string[] groupProperties = {
        "id",
        "displayName",
        "mail",
        "mailNickname",
        "groupTypes",
        "mailEnabled",
        "proxyAddresses"
    };
    protected Office365Directory(PropertyBag prop, Credential credential)
    {
        this.prop = prop;
        this.credential = credential;
    }
    protected List<DirectoryUser> GetUserList()
    {
        List<DirectoryUser> mailboxUserInfo;
        // The groups option is a comma-separated list of group display names. If nothing is
        // configured, the empty string is split instead, so the all-users path is taken when the
        // split yields no entries.
        List<string> groups = new List<string>(StringNormalizer.SafeSplit(prop.ReadString(GlobalPropertyOffice365Groups) ?? string.Empty, ','));
        if (groups.Count > 0)
        {
            mailboxUserInfo = GetFilteredUsers(groups);
        }
        else
        {
            mailboxUserInfo = GetAllUsers();
        }
        // Group-derived entries are appended after user filtering, so the Exchange and
        // enabled-only filters never apply to them.
        if (prop.ReadBoolean(GlobalPropertyOffice365SyncMicrosoft365Groups) == true)
        {
            GetMicrosoft365GroupsAsUsers(mailboxUserInfo);
        }
        return mailboxUserInfo;
    }
    protected DirectoryGroup[] GetGroups()
    {
        List<DirectoryGroup> result = new List<DirectoryGroup>();
        // The group query selects no fields, so Name and Description come from Graph's default
        // group properties. The sorted array follows DirectoryGroup's own ordering.
        foreach (Group group in GetGroupsWithRetry())
        {
            DirectoryGroup info = new DirectoryGroup
            {
                Name = group.DisplayName,
                Description = group.Description
            };
            result.Add(info);
        }
        result.Sort();
        return result.ToArray();
    }
    private List<DirectoryUser> GetAllUsers()
    {
        // The two options read their unset values differently. An unset enabled-only flag gives
        // false, because only an explicit true counts. An unset Exchange-only flag gives true,
        // because only an explicit false disables it.
        bool enabledUsersOnly = prop.ReadBoolean(GlobalPropertyOffice365EnabledOnly) == true;
        bool exchangeOnlineUsersOnly = prop.ReadBoolean(GlobalPropertyOffice365LicensedExchangeOnlineOnly) != false;
        List<DirectoryUser> result = new List<DirectoryUser>();
        foreach (User user in GetUsers())
        {
            LogUserDetails(user);
            // The filters run in order: no enabled Exchange plan, then a disabled or unknown
            // account state. A user is kept only if it passes both.
            if (exchangeOnlineUsersOnly && !HasExchangeMailbox(user))
            {
                continue;
            }
            if (enabledUsersOnly && user.AccountEnabled != true)
            {
                continue;
            }

            // The first user with a given lowercased principal name wins. For example, "Ann@x" and
            // then "ann@x" yield one entry, and it keeps the first user's display name and
            // addresses.
            if (result.FirstOrDefault(x => x.UserName == user.UserPrincipalName.ToLowerInvariant()) == null)
            {
                DirectoryUser info = new DirectoryUser
                {
                    UserName = user.UserPrincipalName.ToLowerInvariant(),
                    FullName = user.DisplayName,
                    SmtpAddresses = BuildSmtpAddresses(user.Mail, user.OtherMails, user.ProxyAddresses)
                };
                result.Add(info);
            }
        }
        return result;
    }
    private void GetMicrosoft365GroupsAsUsers(List<DirectoryUser> dsUsers)
    {
        foreach (Group group in GetMailEnabledMicrosoft365Groups())
        {
            LogGroupDetails(group);
            // A group whose mail, once lowercased, matches an existing user name is skipped, so a
            // real user takes precedence over a group.
            if (!dsUsers.Any(x => x.UserName == group.Mail.ToLowerInvariant()))
            {
                DirectoryUser info = new DirectoryUser
                {
                    UserName = group.Mail.ToLowerInvariant(),
                    FullName = group.DisplayName,
                    SmtpAddresses = BuildSmtpAddresses(group.Mail, null, group.ProxyAddresses)
                };
                dsUsers.Add(info);
            }

        }
    }
    
    private List<DirectoryUser> GetFilteredUsers(List<string> syncGroups)
    {
        bool enabledUsersOnly = prop.ReadBoolean(GlobalPropertyOffice365EnabledOnly) == true;
        bool exchangeOnlineUsersOnly = prop.ReadBoolean(GlobalPropertyOffice365LicensedExchangeOnlineOnly) != false;
        List<DirectoryUser> result = new List<DirectoryUser>();
        // Group IDs are visited in configured order. A user found in several groups is logged and
        // filtered each time but added only once.
        foreach (string groupId in GetGroupsToSynchronize(syncGroups))
        {
            foreach (User user in GetUsersInGroup(groupId))
            {
                LogUserDetails(user);
                if (exchangeOnlineUsersOnly && !HasExchangeMailbox(user))
                {
                    continue;
                }

                if (enabledUsersOnly && user.AccountEnabled != true)
                {
                    continue;
                }

                if (result.FirstOrDefault(x => x.UserName == user.UserPrincipalName.ToLowerInvariant()) == null)
                {
                    DirectoryUser info = new DirectoryUser
                    {
                        UserName = user.UserPrincipalName.ToLowerInvariant(),
                        FullName = user.DisplayName,
                        SmtpAddresses = BuildSmtpAddresses(user.Mail, user.OtherMails, user.ProxyAddresses)
                    };
                    result.Add(info);
                }
            }
        }
        return result;
    }
    private List<string> GetGroupsToSynchronize(List<string> syncGroups)
    {
        // Guards the contract that GetUserList only routes here with at least one configured name.
        if (syncGroups == null || syncGroups.Count == 0)
        {
            throw new InvalidOperationException("Method must not be used with empty syncGroups");
        }
        List<string> result = new List<string>();
        // Matching is by exact, case-sensitive display name, and the first group with that name is
        // taken. A single unknown name aborts the whole sync with a ServerException instead of
        // syncing the remaining groups.
        IEnumerable<Group> availableGroups = GetGroupsWithRetry();
        foreach (string syncGroup in syncGroups)
        {
            Group group = availableGroups.FirstOrDefault(g => g.DisplayName == syncGroup);
            if (group != null)
            {
                result.Add(group.Id);
                continue;
            }
            throw new ServerException(SR.Office365GroupNotFound(syncGroup));
        }
        return result;
    }
    private IEnumerable<Group> GetGroupsWithRetry()
    {
        // Fetches every group in the tenant, following Graph paging to the end, and logs each one
        // as it arrives.
        return ExecuteRequestWithRetryAsync<Group>(async graphClient =>
        {
            List<Group> result = new List<Group>();
            var response = await graphClient.Groups.GetAsync();

            var pageIterator =
                PageIterator<Group, GroupCollectionResponse>.CreatePageIterator(
                    client, response, group =>
                    {
                        LogGroupDetails(group);
                        result.Add(group);
                        // Returning true tells the page iterator to keep going through all pages.
                        return true;
                    });

            await pageIterator.IterateAsync();
            return result;
        });
    }
    private IEnumerable<User> GetUsersInGroup(string groupId)
    {
        return ExecuteRequestWithRetryAsync<User>(async graphClient =>
        {
            List<User> users = new List<User>();
            // Transitive membership includes members of nested groups. Only User objects are kept,
            // so devices, service principals and groups in the result are dropped.
            var response = await graphClient.Groups[groupId].TransitiveMembers
                .GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Select = userProperties;
                });

            var pageIterator =
                PageIterator<DirectoryObject, DirectoryObjectCollectionResponse>.CreatePageIterator(
                    client, response, directoryObject =>
                    {
                        if (directoryObject is User user)
                        {
                            users.Add(user);
                        }

                        return true;
                    });

            await pageIterator.IterateAsync();
            return users;
        });
    }
    private IEnumerable<User> GetUsers()
    {
        return ExecuteRequestWithRetryAsync<User>(async graphClient =>
        {
            List<User> users = new List<User>(); 
            // Uses the same field selection as the group path, so both user sources feed identical
            // data into the filters.
            var response = await client.Users
                .GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Select = userProperties;
                });

            var pageIterator =
                PageIterator<User, UserCollectionResponse>.CreatePageIterator(
                    client, response, user =>
                    {
                        users.Add(user);
                        return true;
                    });

            await pageIterator.IterateAsync();
            return users;
        });
    }
    private IEnumerable<Group> GetMailEnabledMicrosoft365Groups()
    {
        return ExecuteRequestWithRetryAsync<Group>(async client =>
        {
            List<Group> groups = new List<Group>(); 
            var response = await client.Groups
                .GetAsync(config =>
                {
                    config.QueryParameters.Select = groupProperties;

                    // Graph-side filter: only unified (Microsoft 365) groups that are mail-enabled
                    // come back.
                    config.QueryParameters.Filter =
                        "groupTypes/any(c:c eq 'Unified') and mailEnabled eq true";
                });

            var pageIterator =
                PageIterator<Group, GroupCollectionResponse>.CreatePageIterator(
                    client, response, group =>
                    {
                        groups.Add(group);
                        return true;
                    });

            await pageIterator.IterateAsync();
            return groups;
        });
    }
    /// <summary>
    /// Runs the async Graph work synchronously and returns its buffered result. On a keyset failure
    /// it retries with a newly built client. With MaxRetries at 3, that allows one first call plus
    /// up to three retries before the exception is rethrown.
    /// </summary>
    private IEnumerable<T> ExecuteRequestWithRetryAsync<T>(Func<GraphServiceClient,Task<IEnumerable<T>>> func)
    {
        int attempt = 0;
        while (true)
        {
            try
            {
                // The client is shared across calls and built only when missing, which includes
                // the first call and every retry after a reset.
                if (client == null)
                {
                    client = GetClient(credential);
                }
                return AsyncHelper.RunSyncContextFree(func(client));
            }
            catch (ServiceException e)
            {
                // A keyset error surfaces as a CryptographicException nested inside the
                // authentication failure. Only the two keyset HResults trigger a retry; any other
                // cryptographic error falls through to the checks below.
                if (e.InnerException is Azure.Identity.AuthenticationFailedException a
                    && a.InnerException is CryptographicException ce)
                {
                    if (ce.HResult == KeysetDoesNotExistHResult || ce.HResult == KeysetAsRegisteredIsInvalidHResult)
                    {
                        attempt++;
                        if (attempt > MaxRetries)
                        {
                            throw;
                        }
                        // Clearing the cached client makes the next loop iteration call GetClient
                        // again, which builds a new certificate credential.
                        client = null;
                        continue;
                    }
                }
                // Errors from the identity service are rethrown as a ServerException that carries
                // the service's message, with the original exception kept as the inner exception.
                if (e.InnerException is Azure.Identity.AuthenticationFailedException
                    && e.InnerException.InnerException != null
                    && e.InnerException.InnerException is MsalServiceException)
                {
                    ExceptionFormatter.PreserveStackTraceBeforeRethrow(e);
                    throw new ServerException(e.InnerException.InnerException.Message, e);   
                }
                throw;
            }
        }
    }
    private void LogGroupDetails(Group group)
    {
        // Null GroupTypes and ProxyAddresses are logged as empty lists instead of failing the
        // string join.
        Logger.Info(
            $"EntraID Group: Id={group.Id}, DisplayName={group.DisplayName}, Description={group.Description}, Mail={group.Mail}, MailNickname={group.MailNickname}, GroupTypes={string.Join(",", group.GroupTypes ?? new List<string>())}, MailEnabled={group.MailEnabled}, ProxyAddresses={string.Join(",", group.ProxyAddresses ?? new List<string>())}");
    }
    private void LogUserDetails(User user)
    {
        Logger.Info(
            $"EntraID User: {user.UserPrincipalName}, DisplayName: {user.DisplayName}, AccountEnabled: {user.AccountEnabled}, HasExchangeMailbox: {HasExchangeMailbox(user)}");
        // Each user gets one summary line, then either its plans or a "No AssignedPlans" line.
        LogAssignedPlans(user.AssignedPlans);
    }
    private void LogAssignedPlans(IEnumerable<AssignedPlan> plans)
    {
        if (plans != null && plans.Any())
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("  AssignedPlans:");
            foreach (var plan in plans)
            {
                sb.AppendLine(
                    $"    Service={plan.Service}, CapabilityStatus={plan.CapabilityStatus}, ServicePlanId={plan.ServicePlanId}, AssignedDateTime={plan.AssignedDateTime}");
            }
            // TrimEnd removes the newline AppendLine leaves after the last plan, so the log entry
            // does not end with a blank line.
            Logger.Info(sb.ToString().TrimEnd());
        }
        else
        {
            Logger.Info("  No AssignedPlans");
        }
    }
    
    /// <summary>
    /// Builds a lowercased, duplicate-free address list. Proxy addresses come first, then mail,
    /// then otherMails. Null is returned when no address survives normalization.
    /// </summary>
    private string[] BuildSmtpAddresses(string mail, IEnumerable<string> otherMails, IEnumerable<string> proxyAddresses)
    {
        List<string> smtpAddresses = new List<string>();
        if (proxyAddresses != null)
        {
            // The prefix test ignores case, so both "smtp:" and "SMTP:" entries are taken and the
            // five-character prefix is stripped.
            foreach (string pa in proxyAddresses.Where(pa => pa.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase)))
            {
                string address = StringNormalizer.Normalize(pa.Substring("smtp:".Length).ToLowerInvariant());
                if (address != null && !smtpAddresses.Contains(address))
                {
                    // Only the uppercase prefix marks the primary address, and only an address not
                    // already present is moved to the front. For example, proxies ["smtp:b@x",
                    // "SMTP:A@x"] give ["a@x", "b@x"]. Proxies ["smtp:a@x", "SMTP:A@x"] leave a@x
                    // where it was first added.
                    if (pa.StartsWith("SMTP:", StringComparison.Ordinal))
                    {
                        // Set email address as primary email address
                        smtpAddresses.Insert(0, address);
                    }
                    else
                    {
                        smtpAddresses.Add(address);   
                    }
                }
            }
        }
        // Mail is normalized before lowercasing, which is the reverse of the proxy path. Normalize
        // returning null drops the value.
        mail = StringNormalizer.Normalize(mail);
        if (mail != null)
        {
            string key = mail.ToLowerInvariant();
            if (!smtpAddresses.Contains(key))
            {
                smtpAddresses.Add(key);
            }
        }
        if (otherMails != null)
        {
            foreach (string om in otherMails.Select(om => StringNormalizer.Normalize(om.ToLowerInvariant())))
            {
                if (om != null && !smtpAddresses.Contains(om))
                {
                    smtpAddresses.Add(om);
                }
            }
        }
        // Callers receive null, not an empty array, when nothing was collected.
        return smtpAddresses.Count <= 0 ? null : smtpAddresses.ToArray();
    }
    private GraphServiceClient GetClient(Credential credential)
    {
        // The stored credential is read as Office365Credentials, which provides the tenant,
        // application ID and certificate.
        Office365Credentials settingAs = credential.SettingAs<Office365Credentials>();

        Logger.Info($"[OAuth] Creating GraphServiceClient for TenantId={settingAs.TenantId}, ApplicationId={settingAs.ApplicationId}");

        try
        {
            // A trailing slash on the authority base is trimmed before the tenant is appended, so
            // "base/" and "base" both give "base/tenant". ClientSecretCredentialOptions is the
            // options object passed to the certificate credential.
            var cca = new ClientSecretCredentialOptions {AuthorityHost=new Uri(AuthorityBaseUrl.TrimEnd('/') + "/" + settingAs.TenantId)};
            // The app authenticates with its certificate, which is why a missing or unusable key
            // shows up later as the keyset errors that ExecuteRequestWithRetryAsync retries.
            var options = new ClientCertificateCredential(
                settingAs.TenantId,
                settingAs.ApplicationId,
                (System.Security.Cryptography.X509Certificates.X509Certificate2)settingAs.Certificate,
                cca);
            Logger.Info("[OAuth] ClientCertificateCredential created, initializing GraphServiceClient...");
            // The client requests the single configured scope against the subclass's Graph base
            // URL.
            GraphServiceClient graphServiceClient = new GraphServiceClient(options, new [] { GraphApiScope }, GraphApiBaseUrl);
            Logger.Info("[OAuth] GraphServiceClient successfully created.");
            return graphServiceClient;
        }
        catch (Exception ex)
        {
            // The failure is logged here and rethrown unchanged, so ExecuteRequestWithRetryAsync
            // sees the original exception type.
            Logger.Exception("[OAuth] Failed to create GraphServiceClient", ex);
            throw;
        }
        
    }

    private bool HasExchangeMailbox(User user)
    {
        if (user.AssignedPlans != null)
        {
            // A user counts as having a mailbox when any assigned plan has service "exchange" and
            // status "enabled", compared without regard to case. A user with no plans list does
            // not count.
            return user.AssignedPlans.Any(p => p.Service.ToLowerInvariant() == "exchange" && p.CapabilityStatus.ToLowerInvariant() == "enabled");
        }
        return false;
    }
    private readonly PropertyBag prop;
    private readonly Credential credential;

    /// <summary>
    /// Cached Graph client, created by ExecuteRequestWithRetryAsync and set to null there to force
    /// a rebuild.
    /// </summary>
    private GraphServiceClient client;

    /// <summary>
    /// HResults of the cryptographic errors that ExecuteRequestWithRetryAsync treats as retryable
    /// by rebuilding the client.
    /// </summary>
    private const int KeysetDoesNotExistHResult = unchecked((int)0x80090016);                   // NTE_BAD_KEYSET
    private const int KeysetAsRegisteredIsInvalidHResult = unchecked((int)0x8009001A);
    /// <summary>
    /// Retries allowed after the first failed attempt, before the error is rethrown.
    /// </summary>
    private const int MaxRetries = 3;
}
