/*
 * Lists users, groups, organizational units and computer names from an LDAP directory and checks
 * passwords against it. Each public method builds a fresh ADS connection from DirectorySettings
 * through CreateDirectoryService and disposes it before returning. On any failure each one logs
 * the error, reports it and rethrows the result of TranslateException, which turns known
 * connection errors found anywhere in the inner-exception chain into ServerException messages.
 * User listing runs every raw entry through one filtering lambda and merges the address attributes
 * through GetSmtpAddresses. Organizational units are read with System.DirectoryServices directly
 * and built into a GenericFolder tree keyed by distinguished name, with SplitDistinguishedName
 * keeping backslash-escaped commas inside a component.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

using av;

using av.bwi;

using az;

using bu;

using dm;

using dy;

using eq;

using hf;

using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

namespace RalviRio.Storage.DirectoryServices
{
    public static class ActiveDirectorySupport
    {
        /// <summary>
        /// Reads server, SSL flag, bind user, base DN and a protected password from the settings,
        /// and treats an absent SSL flag as false. The caller owns the returned ADS and must
        /// dispose it, which every caller here does with using.
        /// </summary>
        private static ADS CreateDirectoryService(DirectorySettings settings, ProductType productType)
        {
            ADSDirectoryType directoryType = ADSDirectoryType.ActiveDirectory;
            string server = settings[StringTable.Get(82171)];
            bool? useSslValue = settings.GetBoolean(StringTable.Get(82196));
            bool useSsl = useSslValue.GetValueOrDefault(false);
            string userName = settings[StringTable.Get(82239)];
            string baseDn = settings[StringTable.Get(82264)];
            string protectedValue = settings.GetProtectedString(StringTable.Get(82293));

            // Only the service provider edition insists on an explicit server and base DN. Other
            // editions pass nulls straight through to ADS.
            if (productType == ProductType.ServiceProviderEdition && server == null)
            {
                throw new Exception(StringTable.Get(236960));
            }
            if (productType == ProductType.ServiceProviderEdition && baseDn == null)
            {
                throw new Exception(StringTable.Get(237061));
            }

            return new ADS(directoryType, server, userName, GetAuthenticationType(useSsl), baseDn, protectedValue);
        }

        /// <summary>
        /// With SSL the connection uses Ssl. Without it, NegotiateSigningSealing is used, so even a
        /// non-SSL connection is signed and sealed. This must stay in step with
        /// GetDirectoryEntryAuthenticationTypes, which makes the same choice for DirectoryEntry
        /// binds.
        /// </summary>
        private static ADSAuthenticationType GetAuthenticationType(bool useSsl)
        {
            return
                useSsl ? ADSAuthenticationType.Ssl : ADSAuthenticationType.NegotiateSigningSealing;
        }

        /// <summary>
        /// Same decision expressed as System.DirectoryServices flags: SSL gives Secure plus
        /// Encryption, and no SSL gives Secure plus Signing plus Sealing.
        /// </summary>
        private static AuthenticationTypes GetDirectoryEntryAuthenticationTypes(bool useSsl)
        {
            return
                useSsl ? (AuthenticationTypes.Secure | AuthenticationTypes.Encryption)
                    : (AuthenticationTypes.Secure | AuthenticationTypes.Signing
                       | AuthenticationTypes.Sealing);
        }

        /// <summary>
        /// The SSL flag is read only to choose the wording of server-down messages. If reading the
        /// settings itself throws, that error is logged, useSsl stays null and the plain
        /// server-down message is used, so the original exception is still translated.
        /// </summary>
        private static Exception TranslateException(Exception exception, DirectorySettings settings)
        {
            bool? useSsl = null;
            try
            {
                useSsl = settings.GetBoolean(StringTable.Get(82196)).GetValueOrDefault(false);
            }
            catch (Exception settingsException)
            {
                DebugLog.Error(StringTable.Get(237158), settingsException);
            }
            return TranslateException(exception, useSsl);
        }

        /// <summary>
        /// Searches the chain for a COMException first and then an LdapException. Codes the code
        /// treats as server-down throw a ServerException from here, with the SSL wording only when
        /// useSsl is true (null counts as false). The referral code returns a ServerException. Any
        /// other exception is returned unchanged, so the caller's throw rethrows it. Example: an
        /// LdapException with code 81 wrapped in another exception, with useSsl true, ends as
        /// ServerException(ADServerDownSsl).
        /// </summary>
        private static Exception TranslateException(Exception exception, bool? useSsl)
        {
            var comException = FindInnerException<COMException>(exception);
            if (comException != null)
            {
                switch(comException.ErrorCode)
                {
                    case -2147016690:
                    case -2147016689:
                    case -2147016646:
                        if (useSsl == true)
                        {
                            throw new ServerException(SR.ADServerDownSsl);
                        }
                        throw
                            new ServerException(
                                SR.ADServerDown);
                    case -2147016661:
                        return
                            new ServerException(
                                SR.ADReferralReturnedFromServer);
                }
            }

            var ldapException = FindInnerException<LdapException>(exception);
            if (ldapException != null)
            {
                // The LDAP code is logged before matching, so codes that map to nothing still
                // leave a trace in the log.
                DebugLog.Warning(StringTable.Get(237235), ldapException.ErrorCode);
                switch(ldapException.ErrorCode)
                {
                    case 81:
                    case 91:
                        if (useSsl == true)
                        {
                            throw new ServerException(SR.ADServerDownSsl);
                        }
                        throw
                            new ServerException(
                                SR.ADServerDown);
                }
            }
            return exception;
        }

        /// <summary>
        /// Starts with the exception itself and returns the outermost one that is a T0 or a
        /// subclass of it, since the test uses is. Returns null when nothing in the chain matches
        /// or when the exception is null.
        /// </summary>
        private static T0 FindInnerException<T0>(Exception exception) where T0 : Exception
        {
            while (exception != null)
            {
                if (exception is T0)
                {
                    return (T0)exception;
                }
                exception = exception.InnerException;
            }
            return null;
        }

        /// <summary>
        /// Either enumerates every user or, when a group filter is set, gathers the members of the
        /// listed containers and looks each one up. Every candidate goes through addUser, which
        /// filters, builds the AdUserInfo and drops duplicate login names. The result is ordered by
        /// AdUserInfo's own comparison.
        /// </summary>
        public static List<AdUserInfo> GetActiveDirectoryUsers(DirectorySettings settings, ProductType productType)
        {
            try
            {
                using (var directory = CreateDirectoryService(settings, productType))
                {
                    // A missing setting (null) also differs from the fixed string, so a mailbox is
                    // required unless the setting is explicitly set to that value.
                    var requireMailbox = settings[StringTable.Get(82322)] != StringTable.Get(16415);
                    // Disabled and hidden accounts are skipped by default when their settings are
                    // absent.
                    var skipDisabled = settings.GetBoolean(StringTable.Get(82355)).GetValueOrDefault(true);
                    var skipHidden = settings.GetBoolean(StringTable.Get(82388)).GetValueOrDefault(true);
                    var groupFilter = settings[StringTable.Get(82462)];
                    // One setting chooses among three login-name sources: the full user principal
                    // name, its part before the last '@', or the sAMAccountName for any other
                    // value, including an absent one.
                    var useUserPrincipalName = settings[StringTable.Get(82421)] == StringTable.Get(83024);
                    var useUserPrincipalNamePrefix = settings[StringTable.Get(82421)] == StringTable.Get(83049);
                    var users = new List<AdUserInfo>();

                    // Returns early on every rejected entry. The checks run in order, so a later
                    // step can rely on the attribute its chosen name source needs being non-null.
                    Action<ADSEntry> addUser = adsEntry =>
                    {
                        if (adsEntry.DistinguishedName == null)
                        {
                            return;
                        }
                        // Entries whose structural object class differs (case-insensitively) from
                        // the one wanted class are dropped, even if they carry account attributes.
                        if (string.Compare(adsEntry.StructuralObjectClass, StringTable.Get(227537),
                                           StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            return;
                        }
                        // These two checks guarantee that the name source chosen below is non-null
                        // before ToLowerInvariant is called on it.
                        if (adsEntry.SamAccountName == null && !useUserPrincipalName
                            && !useUserPrincipalNamePrefix)
                        {
                            return;
                        }
                        if (adsEntry.UserPrincipalNameMaybeEmpty == null
                            && (useUserPrincipalName
                                || useUserPrincipalNamePrefix))
                        {
                            return;
                        }
                        // Enabled with no value is treated as enabled, so entries without the flag
                        // are kept.
                        if (skipDisabled)
                        {
                            if (adsEntry.Enabled.HasValue)
                            {
                                if (!adsEntry.Enabled.Value)
                                {
                                    return;
                                }
                            }
                        }
                        // Having a MailNickname is what counts as a mailbox here. The
                        // hidden-from-address-lists test only applies when a mailbox is required,
                        // and a missing flag counts as not hidden.
                        if (requireMailbox)
                        {
                            if (adsEntry.MailNickname == null)
                            {
                                return;
                            }
                            if (skipHidden)
                            {
                                if (adsEntry.ExchHideFromAddressLists.HasValue)
                                {
                                    if (adsEntry.ExchHideFromAddressLists.Value)
                                    {
                                        return;
                                    }
                                }
                            }
                        }

                        AdUserInfo userInfo = new AdUserInfo();
                        if (useUserPrincipalName)
                        {
                            userInfo.UserName = adsEntry.UserPrincipalNameMaybeEmpty.ToLowerInvariant();
                        }
                        else if (useUserPrincipalNamePrefix)
                        {
                            string principalName = adsEntry.UserPrincipalNameMaybeEmpty.ToLowerInvariant();
                            int atIndex = principalName.LastIndexOf('@');
                            if (atIndex != -1)
                            {
                                principalName = principalName.Substring(0, atIndex);
                            }
                            userInfo.UserName = principalName;
                        }
                        else
                        {
                            userInfo.UserName = adsEntry.SamAccountName.ToLowerInvariant();
                        }
                        userInfo.DistinguishedName = adsEntry.DistinguishedName;
                        // The full name falls back from display name to sAMAccountName to user
                        // principal name, so it is null only when all three are missing.
                        userInfo.FullName = adsEntry.DisplayName ?? adsEntry.SamAccountName
                            ?? adsEntry.UserPrincipalNameMaybeEmpty;
                        userInfo.SmtpAddresses =
                            GetSmtpAddresses(adsEntry.EmailAddress,
                                              adsEntry.ProxyAddresses);

                        // Duplicates are found by ordinal comparison of the already-lowercased
                        // names, so the first entry seen wins. In prefix mode, two accounts whose
                        // principal names share a prefix but differ in domain collapse into the
                        // first one.
                        if (
                            users.FindIndex(
                                          item =>
                                          string.Compare(item.UserName, userInfo.UserName,
                                                         StringComparison.Ordinal) == 0)
                            == -1)
                        {
                            users.Add(userInfo);
                        }
                    };

                    // The filter is a comma-separated list of container names, trimmed by
                    // SplitAndTrim. All members go into one HashSet, so a user listed under
                    // several containers is looked up once. An unknown container aborts the whole
                    // listing with ADContainerNotFound.
                    if (groupFilter != null)
                    {
                        HashSet<string> memberNames = new HashSet<string>();
                        foreach (string containerName in StringExtensions.SplitAndTrim(groupFilter, ','))
                        {
                            if (!directory.CollectMembers(ADSRetrievalType.Container, containerName, memberNames))
                            {
                                throw new ServerException(SR.ADContainerNotFound(containerName));
                            }
                        }
                        foreach (string memberName in memberNames)
                        {
                            // A member that cannot be found as a user aborts the listing with the
                            // member's name in the message. Each entry is disposed right after
                            // addUser has copied what it needs.
                            using (ADSEntry memberEntry = directory.FindEntry(ADSRetrievalType.User, memberName))
                            {
                                if (memberEntry == null)
                                {
                                    throw new Exception(StringTable.Get(237264) + memberName);
                                }
                                addUser(memberEntry);
                            }
                        }
                    }
                    else
                    {
                        // Without a filter, EnumerateUsers calls addUser once for each user entry
                        // in the directory.
                        directory.EnumerateUsers(addUser);
                    }

                    users.Sort();
                    return users;
                }
            }
            catch (Exception exception)
            {
                // All failures, including ADContainerNotFound, are logged and reported before
                // being translated.
                DebugLog.Error(StringTable.Get(237309), exception);
                ErrorReporter.Report(exception);
                throw TranslateException(exception, settings);
            }
        }

        /// <summary>
        /// Returns the ADS group list as is. Connection failures are translated the same way as for
        /// users.
        /// </summary>
        public static DirectoryGroupInfo[] GetActiveDirectoryGroups(DirectorySettings settings, ProductType productType)
        {
            try
            {
                using (var directory = CreateDirectoryService(settings, productType))
                {
                    return directory.GetGroups();
                }
            }
            catch (Exception exception)
            {
                DebugLog.Error(StringTable.Get(237358), exception);
                ErrorReporter.Report(exception);
                throw TranslateException(exception, settings);
            }
        }

        /// <summary>
        /// Keeps proxy addresses that start with a given prefix (matched case-insensitively),
        /// strips the prefix and lowercases the rest. Entries that also start with a second string
        /// matched case-sensitively are inserted at the front, and the others are appended. The
        /// separate e-mail address is added last if it is not already present. The method returns
        /// null rather than an empty array when nothing qualifies. Example: three matching proxies
        /// where only the second is a case-sensitive match give [second, first, third]. If two are
        /// case-sensitive matches, the later one ends up first.
        /// </summary>
        private static string[] GetSmtpAddresses(string emailAddress, string[] proxyAddresses)
        {
            var addresses = new List<string>();
            if (proxyAddresses != null)
            {
                foreach (string proxyAddress in proxyAddresses)
                {
                    if (proxyAddress.StartsWith(StringTable.Get(235215), StringComparison.OrdinalIgnoreCase))
                    {
                        string address =
                            proxyAddress.Substring(StringTable.Get(235215).Length).ToLowerInvariant();
                        // The duplicate test runs after lowercasing. An address keeps the position
                        // of its first occurrence, even if a later duplicate is a case-sensitive
                        // match.
                        if (!addresses.Contains(address))
                        {
                            if (proxyAddress.StartsWith(StringTable.Get(235224), StringComparison.Ordinal))
                            {
                                addresses.Insert(0, address);
                            }
                            else
                            {
                                addresses.Add(address);
                            }
                        }
                    }
                }
            }
            if (emailAddress != null)
            {
                string address = emailAddress.ToLowerInvariant();
                if (!addresses.Contains(address))
                {
                    addresses.Add(address);
                }
            }
            if (addresses.Count > 0)
            {
                return addresses.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Finds the user under the given name, then works out the principal name to bind with.
        /// Without SSL, the check is left to ADS. With SSL, a direct LDAPS bind with the user's
        /// password is the check. An unknown user or rejected credentials return false; every other
        /// failure is logged, reported and translated.
        /// </summary>
        public static bool ValidateCredentials(DirectorySettings settings, string userName, string password, ProductType productType)
        {
            DebugLog.Info(StringTable.Get(237403), userName);
            try
            {
                string principalName;
                string connectedServer;
                using (var directory = CreateDirectoryService(settings, productType))
                {
                    using (var userEntry = directory.FindEntry(ADSRetrievalType.User, userName))
                    {
                        if (userEntry == null)
                        {
                            DebugLog.Warning(StringTable.Get(237484));
                            return false;
                        }
                        principalName = userEntry.UserPrincipalNameMaybeEmpty;
                        // When the entry has no user principal name, one is built: sAMAccountName,
                        // then a separator, then a dotted domain. The domain comes from the
                        // distinguished-name parts whose first three characters match a fixed
                        // prefix, taking the rest of each part in distinguished-name order.
                        // Example: two matching parts with remainders a and b give the domain a.b.
                        if (principalName == null)
                        {
                            DebugLog.Warning(StringTable.Get(237553));
                            var domainName = new StringBuilder();
                            foreach (string part in userEntry.DistinguishedName.Split(','))
                            {
                                // Length > 3 keeps Substring(0, 3) in range and ensures each
                                // contributed remainder is non-empty. The split on ',' does not
                                // honour escaped commas.
                                if (part.Length > 3
                                    && string.Compare(part.Substring(0, 3), StringTable.Get(236909),
                                                      StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    if (domainName.Length > 0)
                                    {
                                        domainName.Append('.');
                                    }
                                    domainName.Append(part.Substring(3));
                                }
                            }
                            principalName = userEntry.SamAccountName + StringTable.Get(15874) + domainName;
                            DebugLog.Info(StringTable.Get(237699), principalName);
                        }
                        else
                        {
                            DebugLog.Info(StringTable.Get(237744), principalName);
                        }
                    }

                    // The SSL flag decides the path. Without SSL, validation happens while the ADS
                    // connection is still open. With SSL, only the connected server name is kept,
                    // and ADS is disposed before the direct bind.
                    var useSsl = settings.GetBoolean(StringTable.Get(82196)).GetValueOrDefault(false);
                    if (!useSsl)
                    {
                        return directory.ValidateCredentials(principalName, password, GetAuthenticationType(useSsl));
                    }

                    connectedServer = directory.ConnectedServer;
                }

                // A configured server wins; otherwise the server ADS actually connected to is
                // used. The port is 636, the standard LDAPS port, unless the host string names
                // one.
                var endpoint = HostAndPort.Parse(settings[StringTable.Get(82171)] ?? connectedServer, 636, HostAndPort.ParseFlags.None);

                DebugLog.Info(StringTable.Get(237805), endpoint.Host, endpoint.Port);
                // The identifier marks the host as a fully qualified DNS name and asks for a
                // connection-oriented session.
                using (LdapConnection connection = new LdapConnection(new LdapDirectoryIdentifier(endpoint.Host, endpoint.Port, true, false)))
                {
                    // Negotiate authentication over LDAP version 3 with SSL turned on. These must
                    // be set before Bind, because the bind with the user's own credentials is the
                    // password check.
                    connection.AuthType = AuthType.Negotiate;
                    connection.SessionOptions.ProtocolVersion = 3;
                    connection.SessionOptions.SecureSocketLayer = true;

                    try
                    {
                        connection.Bind(new NetworkCredential(principalName, password));
                    }
                    catch (LdapException bindException)
                    {
                        // Code 49 is treated as rejected credentials and returns false. Any other
                        // bind error is rethrown to the outer catch and translated there.
                        if (bindException.ErrorCode == 49)
                        {
                            DebugLog.Warning(StringTable.Get(237854));
                            return false;
                        }
                        throw;
                    }
                    return true;
                }
            }
            catch (Exception exception)
            {
                DebugLog.Error(StringTable.Get(237931), exception);
                ErrorReporter.Report(exception);
                throw TranslateException(exception, settings);
            }
        }

        /// <summary>
        /// Returns null when no computer entry matches the name. Connection failures are translated
        /// like the other lookups.
        /// </summary>
        public static string GetComputerDistinguishedName(DirectorySettings settings, string computerName, ProductType productType)
        {
            try
            {
                using (var directory = CreateDirectoryService(settings, productType))
                {
                    using (var computerEntry = directory.FindEntry(ADSRetrievalType.Computer, computerName))
                    {
                        if (computerEntry != null)
                        {
                            return computerEntry.DistinguishedName;
                        }
                        return null;
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.Error(StringTable.Get(237988), exception);
                ErrorReporter.Report(exception);
                throw TranslateException(exception, settings);
            }
        }

        /// <summary>
        /// Takes its connection values as arguments instead of DirectorySettings, and works with
        /// DirectoryEntry and DirectorySearcher directly. It reads the default naming context from
        /// the root entry, derives a dotted domain name from it as the top folder, searches the
        /// whole subtree, and nests one folder per relative name component under it.
        /// </summary>
        public static GenericFolder GetOrganizationalUnits(ProductType productType, string server, bool useSsl, string userName,
                                         string password)
        {
            try
            {
                // As in CreateDirectoryService, only the service provider edition rejects a
                // missing server or user name.
                if (productType == ProductType.ServiceProviderEdition && server == null)
                {
                    throw new Exception(StringTable.Get(236960));
                }
                if (productType == ProductType.ServiceProviderEdition && userName == null)
                {
                    throw new Exception(StringTable.Get(237061));
                }

                // With no server, the path gets no host part at all; otherwise the server and a
                // separator are appended to the prefix.
                string ldapPrefix = StringTable.Get(238061);
                if (server != null)
                {
                    ldapPrefix += server + StringTable.Get(7373);
                }

                var authenticationTypes = GetDirectoryEntryAuthenticationTypes(useSsl);

                DebugLog.Info(StringTable.Get(238074), ldapPrefix);
                string namingContext;
                using (DirectoryEntry ldapEntry = new DirectoryEntry(ldapPrefix + StringTable.Get(238147), userName, password, authenticationTypes))
                {
                    // The cast assumes the property holds a single string value.
                    namingContext = (string)ldapEntry.Properties[StringTable.Get(238160)].Value;
                }
                DebugLog.Info(StringTable.Get(238189), namingContext);

                DebugLog.Info(StringTable.Get(238234));

                // Each component contributes the text after its first '='; a component with no '='
                // is used whole. Example: "DC=corp,DC=example" gives "corp.example".
                var domainName = new StringBuilder();
                foreach (string component in SplitDistinguishedName(namingContext))
                {
                    if (domainName.Length != 0)
                    {
                        domainName.Append('.');
                    }
                    int separatorIndex = component.IndexOf('=');
                    if (separatorIndex != -1)
                    {
                        domainName.Append(component.Substring(separatorIndex + 1));
                    }
                    else
                    {
                        domainName.Append(component);
                    }
                }

                DebugLog.Info(StringTable.Get(238319), domainName.ToString());

                GenericFolder root = new GenericFolder();
                GenericFolder domainFolder = root.CreateFolder(domainName.ToString());
                // The domain folder's Key is the naming context itself, and every descendant gets
                // its full distinguished name as Key.
                domainFolder.Key = namingContext;

                using (DirectoryEntry searchRoot = new DirectoryEntry(ldapPrefix + namingContext, userName, password, authenticationTypes))
                {
                    DebugLog.Info(StringTable.Get(238348));
                    using (DirectorySearcher searcher =
                               new DirectorySearcher(
                                                     searchRoot, StringTable.Get(238441),
                                                     new string[]
                                                     {
                                                         StringTable.Get(238522),
                                                         StringTable.Get(238527),
                                                         StringTable.Get(7046)
                                                     }, System.DirectoryServices.SearchScope.Subtree))
                    {
                        using (var searchResults = searcher.FindAll())
                        foreach (SearchResult searchResult in searchResults)
                        {
                            string distinguishedName = null;
                            string name = null;
                            string description = null;
                            ResultPropertyValueCollection values;

                            values = searchResult.Properties[StringTable.Get(7046)];
                            // Only single-valued properties are used; a missing or multi-valued
                            // property leaves the variable null.
                            if (values.Count == 1)
                            {
                                distinguishedName = values[0] as string;
                            }
                            values = searchResult.Properties[StringTable.Get(238522)];
                            if (values.Count == 1)
                            {
                                name = values[0] as string;
                            }
                            values = searchResult.Properties[StringTable.Get(238527)];
                            if (values.Count == 1)
                            {
                                description = values[0] as string;
                            }

                            DebugLog.Info(StringTable.Get(238532), distinguishedName, name, description);

                            // Only results strictly below the naming context are placed, matched
                            // by an ordinal, case-sensitive suffix test. Everything else,
                            // including the naming context entry itself, is logged and skipped.
                            if (distinguishedName != null && distinguishedName.EndsWith(StringTable.Get(14921) + namingContext, StringComparison.Ordinal))
                            {
                                // Removes the separator plus the naming context (1 + its length),
                                // splits what remains and reverses it, so the outermost container
                                // comes first. Example: "OU=b,OU=a,DC=x" with naming context
                                // "DC=x" gives ["OU=a", "OU=b"], nested as domain / OU=a / OU=b.
                                var components = SplitDistinguishedName(distinguishedName.Substring(0, distinguishedName.Length - 1 - namingContext.Length));
                                Array.Reverse(components);
                                GenericFolder folder = domainFolder;
                                foreach (string component in components)
                                {
                                    folder = folder.CreateFolder(component);
                                }
                                // The display text prefers the description, then the name, then
                                // the raw component used as the folder name.
                                folder.OverrideDisplayText = description ?? (name ?? folder.Name);
                                folder.Key = distinguishedName;
                            }
                            else
                            {
                                DebugLog.Warning(StringTable.Get(238585));
                            }
                        }
                    }
                }

                // Children are ordered by display text using current-culture, case-insensitive
                // comparison.
                root.SortChildren((k1, k2) => string.Compare(k1.DisplayText, k2.DisplayText, StringComparison.CurrentCultureIgnoreCase), true);

                return root;
            }
            catch (Exception exception)
            {
                DebugLog.Error(StringTable.Get(238706), exception);
                ErrorReporter.Report(exception);
                // Has no settings to consult, so the useSsl argument picks the wording of
                // server-down messages directly.
                throw TranslateException(exception, useSsl);
            }
        }

        /// <summary>
        /// Splits on commas not preceded by a backslash. A backslash and the character after it are
        /// copied verbatim, so "a\,b,c" gives ["a\,b", "c"]. Empty components are dropped and
        /// spaces are not trimmed, so "a, b" gives ["a", " b"]. A trailing lone backslash is kept
        /// in the last component.
        /// </summary>
        private static string[] SplitDistinguishedName(string distinguishedName)
        {
            var components = new List<string>();
            var current = new StringBuilder();

            for (int index = 0; index < distinguishedName.Length; index++)
            {
                char character = distinguishedName[index];
                if (character == '\\')
                {
                    current.Append(character);
                    if (++index < distinguishedName.Length)
                    {
                        current.Append(distinguishedName[index]);
                    }
                }
                else if (character == ',')
                {
                    if (current.Length > 0)
                    {
                        components.Add(current.ToString());
                        current.Length = 0;
                    }
                }
                else
                {
                    current.Append(character);
                }
            }
            if (current.Length > 0)
            {
                components.Add(current.ToString());
                current.Length = 0;
            }

            return components.ToArray();
        }
    }
}
