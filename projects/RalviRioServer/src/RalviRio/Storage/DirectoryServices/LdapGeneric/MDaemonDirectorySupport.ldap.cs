/*
 * Reads users, groups and a folder tree from an LDAP directory through
 * System.DirectoryServices.Protocols, always on connections opened by
 * LdapGenericConnectionManager.zgo and disposed by using. Every query goes through Search, which
 * pages results 1000 at a time and hands each entry to a callback, so the public methods only
 * collect what their callbacks build. GetUsers searches users under a root DN, which DetectBaseDn
 * supplies when the settings leave it unset. When group names are configured, it then walks group
 * membership breadth-first and keeps only the users reached from those groups. GetGroups and
 * GetFolders reuse FetchGroups and the DN helpers in the same way.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Text;
using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRio.Storage.DirectoryServices.LDAPGeneric;

namespace RalviRio.Storage.DirectoryServices.LdapGeneric
{
    public static class LdapGenericSupport
    {
        /// <summary>
        /// The first of these found in a mail attribute value decides how GetUsers handles it: a
        /// colon marks a prefixed value, while a double quote or neither means the value is taken
        /// whole.
        /// </summary>
        private static readonly char[] AddressSeparators = new char[] { ':', '"' };

        /// <summary>
        /// Returns true when a connection can be opened and disposed with the given credentials;
        /// any exception in either step is logged and turns into false, so callers never see the
        /// cause.
        /// </summary>
        public static bool Authenticate(bu.ako connectionSettings, string userName, string password)
        {
            bool loginSucceeded;
            try
            {
                // The connection is never used: opening it is the check, and disposing it straight
                // away releases it.
                using (LdapGenericConnectionManager.zgo(connectionSettings, userName, password))
                {
                    // Having successfully created and disposed a connection object, the login worked.
                }
                loginSucceeded = true;
            }
            catch (Exception ex)
            {
                DebugLog.hbm(az.ctz.Get(240902), ex);
                loginSucceeded = false;
            }
            return loginSucceeded;
        }

        #region User Detection
        /// <summary>
        /// Returns the directory users with lower-cased names and their addresses, cut down to
        /// members of the configured groups when there are any, and sorted. Throws on incomplete
        /// settings, on an unknown selected group and on two users with the same user name.
        /// </summary>
        public static List<dm.aow> GetUsers(bu.ako settings)
        {
            string rootDn = settings[az.ctz.Get(84896)];
            string userFilter = settings[az.ctz.Get(84982)];
            string userNameAttribute = settings[az.ctz.Get(85019)];
            bool discardDomainPart = settings.__n527142f5c10d590cdc8b2416(az.ctz.Get(85064)) == az.ctz.Get(16410);
            string fullNameAttribute = settings[az.ctz.Get(85133)];
            string[] mailAttributes = eq.xb.iyh(settings[az.ctz.Get(85178)], ',');
            string groupNames = settings[az.ctz.Get(85496)];
            string memberAttribute = settings[az.ctz.Get(85382)];
            string memberFilterPattern = settings[az.ctz.Get(85435)];
            // Both checks run before any connection is opened: a user name attribute is always
            // required, and a member attribute is required only when group names are configured.
            if (userNameAttribute == null)
            {
                throw new Exception(av.bwo.LdapSettingsIncomplete);
            }
            if (groupNames != null && memberAttribute == null)
            {
                throw new Exception(av.bwo.LdapSettingsIncomplete);
            }
            List<dm.aow> list = new List<dm.aow>();
            // One connection serves the user search, the group lookups and all membership
            // searches, and it is disposed before the sort and the duplicate check.
            using (ce.bxc conn = LdapGenericConnectionManager.zgo(settings, null, null))
            {
                // An unset root DN is read from the server once here and reused by the membership
                // searches below.
                if (rootDn == null)
                {
                    rootDn = DetectBaseDn(conn);
                }
                // Only the configured attributes are requested, so entries arrive without the rest
                // of their data.
                dm.ark attributes = new dm.ark();
                attributes.pcd(userNameAttribute, StringComparison.InvariantCultureIgnoreCase);
                if (fullNameAttribute != null)
                {
                    attributes.pcd(fullNameAttribute, StringComparison.InvariantCultureIgnoreCase);
                }
                if (mailAttributes != null)
                {
                    foreach (string value in mailAttributes)
                    {
                        attributes.pcd(value, StringComparison.InvariantCultureIgnoreCase);
                    }
                }
                Search(conn, rootDn, userFilter, SearchScope.Subtree, attributes.ToArray(), delegate (SearchResultEntry entry)
                {
                    // Entries that lack the user name attribute are skipped entirely, so they
                    // never reach the group filter either.
                    string userName = GetAttributeValue(entry, userNameAttribute);
                    if (userName != null)
                    {
                        dm.aow directoryUserInfo = new dm.aow();
                        directoryUserInfo.UserName = userName.ToLowerInvariant();
                        if (discardDomainPart)
                        {
                            // Cuts the name at the first @ outside double quotes. For
                            // "j@d"@example.com the quoted @ is skipped, and the part before the
                            // second @ is passed through eq.xb.iyl; it is used only when that call
                            // returns non-null.
                            int atIndex = IndexOfUnquoted(directoryUserInfo.UserName, '@');
                            if (atIndex != -1)
                            {
                                string localPart = eq.xb.iyl(directoryUserInfo.UserName.Substring(0, atIndex));
                                if (localPart != null)
                                {
                                    directoryUserInfo.UserName = localPart;
                                }
                            }
                        }
                        // This DN is the key that member values are matched against below,
                        // compared ignoring case.
                        directoryUserInfo.DistinguishedName = eq.xb.iyl(entry.DistinguishedName);
                        if (fullNameAttribute != null)
                        {
                            directoryUserInfo.FullName = GetAttributeValue(entry, fullNameAttribute);
                        }
                        dm.ark addresses = new dm.ark();
                        if (mailAttributes != null)
                        {
                            foreach (string attributeName in mailAttributes)
                            {
                                string[] values = GetAttributeValues(entry, attributeName);
                                if (values != null)
                                {
                                    foreach (string rawAddress in values)
                                    {
                                        // Example: "a:b"@x.com has its first separator at the
                                        // quote, so it is kept whole. A value whose first
                                        // separator is a colon is kept only when it has the
                                        // expected prefix, and any other prefixed value is
                                        // dropped.
                                        int separatorIndex = rawAddress.IndexOfAny(AddressSeparators);
                                        if (separatorIndex != -1 && rawAddress[separatorIndex] == ':')
                                        {
                                            // Keeps the value without its first five characters,
                                            // lower-cased. If the value also starts with a second
                                            // prefix, compared case-sensitively, that address is
                                            // moved to the front of the list.
                                            if (rawAddress.StartsWith(az.ctz.Get(235215), StringComparison.OrdinalIgnoreCase))
                                            {
                                                string address = eq.xb.iyl(rawAddress.Substring(5).ToLowerInvariant());
                                                addresses.pcd(address, StringComparison.Ordinal);
                                                if (rawAddress.StartsWith(az.ctz.Get(235224), StringComparison.Ordinal))
                                                {
                                                    // Index 0 already means first place, and -1 means
                                                    // pcf did not find the address, so only other
                                                    // positions are moved.
                                                    int index = addresses.pcf(address, StringComparison.Ordinal);
                                                    if (index != -1 && index != 0)
                                                    {
                                                        addresses.RemoveAt(index);
                                                        addresses.Insert(0, address);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Values with no colon, or with a quote before the
                                            // first colon, are stored whole and lower-cased, with
                                            // no prefix check.
                                            addresses.pcd(rawAddress.ToLowerInvariant(), StringComparison.Ordinal);
                                        }
                                    }
                                }
                            }
                        }
                        // SmtpAddresses stays unset, not empty, for users with no usable address.
                        if (addresses.Count > 0)
                        {
                            directoryUserInfo.SmtpAddresses = addresses.ToArray();
                        }
                        list.Add(directoryUserInfo);
                    }
                });
                // Group filtering: users are indexed by DN and the selected groups seed a queue.
                // The members of each group are then resolved either to users, which are approved,
                // or to further groups, which are queued.
                if (groupNames != null)
                {
                    DebugLog.hbj(az.ctz.Get(240935), list.Count);
                    Dictionary<string, dm.aow> usersByDn = new Dictionary<string, dm.aow>(StringComparer.InvariantCultureIgnoreCase);
                    foreach (dm.aow user in list)
                    {
                        // Dictionary.Add throws if two users share a DN, ignoring case.
                        usersByDn.Add(user.DistinguishedName, user);
                    }
                    DebugLog.hbj(az.ctz.Get(241024));
                    List<GroupEntry> groups = FetchGroups(conn, settings);
                    DebugLog.hbj(az.ctz.Get(241105), groups.Count);
                    Dictionary<string, GroupEntry> groupsByDn = new Dictionary<string, GroupEntry>(StringComparer.InvariantCultureIgnoreCase);
                    foreach (GroupEntry group in FetchGroups(conn, settings))
                    {
                        groupsByDn.Add(group.DistinguishedName, group);
                    }
                    DebugLog.hbj(az.ctz.Get(241170));
                    Queue<string> queue = new Queue<string>();
                    string[] selectedGroupNames = eq.xb.iyh(groupNames, ',');
                    // Each configured name must match a fetched group name, ignoring case; the
                    // first name without a match aborts the whole import with an exception.
                    foreach (string groupName in selectedGroupNames)
                    {
                        GroupEntry selectedGroup = groups.Find((GroupEntry candidate) => string.Compare(candidate.Name, groupName, StringComparison.InvariantCultureIgnoreCase) == 0);
                        if (selectedGroup != null)
                        {
                            DebugLog.hbj(az.ctz.Get(241247), selectedGroup.DistinguishedName, selectedGroup.Name);
                            queue.Enqueue(selectedGroup.DistinguishedName);
                            continue;
                        }
                        DebugLog.hbl(az.ctz.Get(241284), groupName);
                        throw new Exception(av.bwo.zci(groupName));
                    }
                    // processedGroupDns stops cycles. If group A lists B and B lists A, A is not
                    // queued again after its first visit, so the loop ends.
                    HashSet<string> approvedUserDns = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                    HashSet<string> processedGroupDns = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                    while (queue.Count > 0)
                    {
                        string groupDn = queue.Dequeue();
                        processedGroupDns.Add(groupDn);
                        DebugLog.hbj(az.ctz.Get(241317), groupDn);
                        HashSet<string> containedDns = new HashSet<string>(StringComparer.Ordinal);
                        // A base-scope search on the DN of the group returns only that entry's
                        // member values; a DN that is missing from the directory surfaces from
                        // Search as a NoSuchObject error.
                        Search(conn, groupDn, null, SearchScope.Base, new string[1]
                        {
                            memberAttribute
                        }, delegate (SearchResultEntry matchedGroupEntry)
                        {
                            string[] members = GetAttributeValues(matchedGroupEntry, memberAttribute) ?? new string[0];
                            foreach (string rawMember in members)
                            {
                                string member = eq.xb.iyl(rawMember);
                                if (member != null)
                                {
                                    containedDns.Add(member);
                                }
                            }
                        });
                        HashSet<string> resultDistinguishedNames;
                        // With a pattern, member values are not used as DNs directly. Each value
                        // is placed into the pattern, and the DNs of the entries that match the
                        // combined filters under the root DN become the members, so values that
                        // match nothing drop out.
                        if (memberFilterPattern != null && containedDns.Count > 0)
                        {
                            resultDistinguishedNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                            // 1024 caps the length of each generated filter, so a large group
                            // produces several searches instead of one long filter.
                            foreach (string memberFilter in BuildMembershipFilters(containedDns, memberFilterPattern, 1024))
                            {
                                Search(conn, rootDn, memberFilter, SearchScope.Subtree, new string[0], delegate (SearchResultEntry resultEntry)
                                {
                                    resultDistinguishedNames.Add(resultEntry.DistinguishedName);
                                });
                            }
                        }
                        else
                        {
                            resultDistinguishedNames = new HashSet<string>(containedDns, StringComparer.InvariantCultureIgnoreCase);
                        }
                        containedDns = null;
                        foreach (string resultDn in resultDistinguishedNames)
                        {
                            string dn = eq.xb.iyl(resultDn);
                            if (dn == null)
                            {
                                continue;
                            }
                            // Users are checked before groups, so a DN known as both is treated as
                            // a user and never expanded.
                            if (usersByDn.ContainsKey(dn))
                            {
                                approvedUserDns.Add(dn);
                                continue;
                            }
                            if (groupsByDn.ContainsKey(dn))
                            {
                                // The queue check avoids queueing a group twice when several
                                // groups name it before it is processed.
                                if (!processedGroupDns.Contains(dn) && !queue.Contains(dn))
                                {
                                    DebugLog.hbj(az.ctz.Get(241362), dn);
                                    queue.Enqueue(dn);
                                }
                            }
                            else
                            {
                                // Members that are neither known users nor known groups, such as
                                // entries the user filter excluded, are only logged.
                                DebugLog.hbk(az.ctz.Get(241395), dn);
                            }
                        }
                    }
                    DebugLog.hbj(az.ctz.Get(241504), approvedUserDns.Count);
                    // The unfiltered list is replaced by the approved users; a user reached
                    // through several groups appears only once because approvals are kept in a
                    // set.
                    list.Clear();
                    foreach (string key in approvedUserDns)
                    {
                        list.Add(usersByDn[key]);
                    }
                }
            }
            // After sorting, each user name is compared with the one before it, ignoring case, and
            // the first match throws an exception naming the user name attribute and the repeated
            // value.
            list.Sort();
            DebugLog.hbj(az.ctz.Get(241549));
            for (int i = 1; i < list.Count; i++)
            {
                if (string.Compare(list[i].UserName, list[i - 1].UserName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    throw new Exception(av.bwo.zch(userNameAttribute, list[i - 1].UserName));
                }
            }
            return list;
        }

        /// <summary>
        /// Puts each DN, escaped, into the placeholder of the pattern and wraps the result as one
        /// clause. Consecutive clauses are packed into one string until the next clause would fail
        /// the length check, and each string is wrapped once more when it is flushed. The order of
        /// the DNs is kept.
        /// </summary>
        private static List<string> BuildMembershipFilters(IEnumerable<string> distinguishedNames, string filterPattern, int maxFilterLength)
        {
            if (distinguishedNames == null)
            {
                throw new ArgumentNullException(az.ctz.Get(241650));
            }
            if (filterPattern == null)
            {
                throw new ArgumentNullException(az.ctz.Get(241663));
            }
            List<string> clauses = new List<string>();
            StringBuilder sb = new StringBuilder();
            // Used by the loop and by the final step; it emits nothing for an empty buffer, so no
            // empty wrapped filter is ever produced.
            Action flushClause = delegate ()
            {
                if (sb.Length > 0)
                {
                    clauses.Add(az.ctz.Get(320114) + sb.ToString() + az.ctz.Get(16343));
                    sb.Length = 0;
                }
            };
            foreach (string distinguishedName in distinguishedNames)
            {
                string text = az.ctz.Get(30346) + filterPattern.Replace(az.ctz.Get(241696), EscapeFilterValue(distinguishedName)) + az.ctz.Get(16343);
                // Example with the limit of 1024: 1000 buffered characters and a 30-character
                // clause give 3 + 1000 + 30 = 1033, so the buffer is flushed and the clause starts
                // a new string. A single clause over the limit is still emitted on its own,
                // because flushing an empty buffer does nothing.
                if (3 + sb.Length + text.Length > maxFilterLength)
                {
                    flushClause();
                }
                sb.Append(text);
            }
            // Flushes the last partial string; with no DNs at all the result is an empty list.
            flushClause();
            return clauses;
        }

        /// <summary>
        /// Searches the whole subtree under the root DN, or under the detected base DN, with the
        /// configured group filter. Returns one entry for each group that has a name; both the
        /// filter and the name attribute are required.
        /// </summary>
        private static List<GroupEntry> FetchGroups(ce.bxc conn, bu.ako settings)
        {
            string rootDn = settings[az.ctz.Get(84896)];
            string groupFilter = settings.__n527142f5c10d590cdc8b2416(az.ctz.Get(85231));
            string groupNameAttribute = settings.__n527142f5c10d590cdc8b2416(az.ctz.Get(85276));
            string groupDescriptionAttribute = settings.__n527142f5c10d590cdc8b2416(az.ctz.Get(85325));
            if (groupFilter == null || groupNameAttribute == null)
            {
                throw new Exception(av.bwo.LdapSettingsIncomplete);
            }
            if (rootDn == null)
            {
                rootDn = DetectBaseDn(conn);
            }
            List<GroupEntry> list = new List<GroupEntry>();
            dm.ark attributes = new dm.ark();
            attributes.pcd(groupNameAttribute, StringComparison.InvariantCultureIgnoreCase);
            if (groupDescriptionAttribute != null)
            {
                attributes.pcd(groupDescriptionAttribute, StringComparison.InvariantCultureIgnoreCase);
            }
            Search(conn, rootDn, groupFilter, SearchScope.Subtree, attributes.ToArray(), delegate (SearchResultEntry entry)
            {
                string name = GetAttributeValue(entry, groupNameAttribute);
                if (name != null)
                {
                    // Description stays null when no description attribute is configured or when
                    // the entry lacks it.
                    string description = (groupDescriptionAttribute != null) ? GetAttributeValue(entry, groupDescriptionAttribute) : null;
                    list.Add(new GroupEntry
                    {
                        DistinguishedName = entry.DistinguishedName,
                        Name = name,
                        Description = description
                    });
                }
            });
            // Sorts the groups by name, then compares each group name with the one just before it,
            // ignoring case, and throws on a match; GetUsers finds the selected groups by these names.
            list.Sort((GroupEntry x, GroupEntry y) => string.Compare(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase));
            for (int i = 1; i < list.Count; i++)
            {
                if (string.Compare(list[i].Name, list[i - 1].Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    throw new Exception(av.bwo.zcg(groupNameAttribute, list[i - 1].Name));
                }
            }
            return list;
        }
        #endregion

        #region Group Detection
        /// <summary>
        /// Opens its own connection and returns every group from FetchGroups as a
        /// DirectoryGroupInfo with a null third value, sorted by name ignoring case.
        /// </summary>
        public static DirectoryGroupInfo[] GetGroups(bu.ako settings)
        {
            using (ce.bxc conn = LdapGenericConnectionManager.zgo(settings, null, null))
            {
                List<GroupEntry> list = FetchGroups(conn, settings);
                DirectoryGroupInfo[] array = new DirectoryGroupInfo[list.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    GroupEntry group = list[i];
                    array[i] = new DirectoryGroupInfo(group.Name, group.Description, default(int?));
                }
                Array.Sort(array, (DirectoryGroupInfo x, DirectoryGroupInfo y) => string.Compare(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase));
                return array;
            }
        }
        #endregion

        #region Folder Detection
        /// <summary>
        /// Builds connection settings from the arguments alone, so no root DN or filters from other
        /// settings apply. Returns a folder tree with one top folder for the base DN of the server
        /// and, beneath it, one folder for each directory level of every entry found.
        /// </summary>
        public static GenericFolder GetFolders(string port, string host, bool useSsl, string userName, string password)
        {
            PropertySet propertySet = new PropertySet();
            propertySet.__n17fddecc665c9bc81b60c82d(az.ctz.Get(84679), port);
            propertySet.__n17fddecc665c9bc81b60c82d(az.ctz.Get(84716), host);
            // The SSL flag is stored as one of two fixed setting strings; the true value is the
            // same one GetUsers compares against for its domain-part option.
            propertySet.__n17fddecc665c9bc81b60c82d(az.ctz.Get(84757), useSsl ? az.ctz.Get(16410) : az.ctz.Get(16415));
            propertySet.__n17fddecc665c9bc81b60c82d(az.ctz.Get(84814), userName);
            propertySet.__n17fddecc665c9bc81b60c82d(az.ctz.Get(84855), password);
            GenericFolder rootFolder = new GenericFolder();
            using (ce.bxc conn = LdapGenericConnectionManager.zgo(propertySet, null, null))
            {
                // Holds only the detected base DN, and the loop below handles it as one context.
                dm.ark contexts = new dm.ark();
                contexts.Add(DetectBaseDn(conn));
                foreach (string item in contexts)
                {
                    DebugLog.hbj(az.ctz.Get(241758), item);
                    // Example: DC=example,DC=com is displayed as example.com.
                    string displayText = GetContextDisplayText(item);
                    DebugLog.hbj(az.ctz.Get(241779), displayText);
                    GenericFolder genericFolder = rootFolder.CreateFolder(displayText);
                    genericFolder.Key = item;
                    DebugLog.hbj(az.ctz.Get(238348));
                    Search(conn, item, az.ctz.Get(238441), SearchScope.Subtree, new string[2] { az.ctz.Get(238522), az.ctz.Get(238527) }, delegate (SearchResultEntry entry)
                    {
                        string distinguishedName = entry.DistinguishedName;
                        string name = GetAttributeValue(entry, az.ctz.Get(238522));
                        string displayName = GetAttributeValue(entry, az.ctz.Get(238527));
                        DebugLog.hbj(az.ctz.Get(238532), distinguishedName, name, displayName);
                        // Only entries whose DN ends with the context DN after a fixed separator
                        // are placed in the tree; all others are logged and skipped.
                        if (distinguishedName.EndsWith(az.ctz.Get(14921) + item, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Cuts off the context DN and the one character before it, splits what
                            // remains into components and reverses them, so the component nearest
                            // the context becomes the first folder level. For OU=a,OU=b under the
                            // context, OU=b is created before OU=a.
                            string[] relativeParts = SplitDistinguishedName(distinguishedName.Substring(0, distinguishedName.Length - 1 - item.Length));
                            Array.Reverse(relativeParts);
                            GenericFolder folder = genericFolder;
                            foreach (string part in relativeParts)
                            {
                                folder = folder.CreateFolder(part);
                            }
                            // The folder shows the display name of the entry, else its name
                            // attribute, else the folder's own name, and its Key records the full
                            // DN.
                            folder.OverrideDisplayText = displayName ?? name ?? folder.Name;
                            folder.Key = distinguishedName;
                        }
                        else
                        {
                            DebugLog.hbk(az.ctz.Get(238585));
                        }
                    });
                }
            }
            // The comparer orders folders by display text under the current culture, ignoring
            // case.
            rootFolder.ofg((GenericFolder x, GenericFolder y) => string.Compare(x.DisplayText, y.DisplayText, StringComparison.CurrentCultureIgnoreCase), true);
            return rootFolder;
        }

        /// <summary>
        /// Joins, with dots, the value after the first = of each DN component; a component without
        /// = is copied whole, and escaped commas stay inside their component.
        /// </summary>
        private static string GetContextDisplayText(string distinguishedName)
        {
            StringBuilder sb = new StringBuilder();
            string[] array = SplitDistinguishedName(distinguishedName);
            foreach (string text in array)
            {
                if (sb.Length != 0)
                {
                    sb.Append('.');
                }
                int num = text.IndexOf('=');
                if (num != -1)
                {
                    sb.Append(text.Substring(num + 1));
                }
                else
                {
                    sb.Append(text);
                }
            }
            return sb.ToString();
        }
        #endregion

        #region Networking Utility
        /// <summary>
        /// Runs one search and requests pages of 1000 entries, calling rowHandler for each entry as
        /// each page arrives, so callers collect results as they are read.
        /// </summary>
        private static void Search(ce.bxc conn, string baseDN, string filter, SearchScope scope, string[] attributes, Action<SearchResultEntry> rowHandler)
        {
            DebugLog.hbj(az.ctz.Get(241816), baseDN, filter, scope, eq.xb.iyi(attributes ?? new string[0], ',', true));
            DirectoryRequest directoryRequest = new SearchRequest(baseDN, filter, scope, attributes);
            PageResultRequestControl pageResultRequestControl = new PageResultRequestControl(1000);
            directoryRequest.Controls.Add(pageResultRequestControl);
            try
            {
                do
                {
                    SearchResponse searchResponse;
                    try
                    {
                        searchResponse = (SearchResponse)conn.zft(directoryRequest);
                    }
                    catch (DirectoryOperationException ex)
                    {
                        // A missing base object produces an exception with the server message plus
                        // an explanatory suffix; every other directory error is rethrown
                        // unchanged.
                        if (ex.Response != null && ex.Response.ResultCode == ResultCode.NoSuchObject)
                        {
                            throw new Exception(ex.Message + az.ctz.Get(14737) + av.bwo.LdapDirOpExNoSuchObjectSuffix, ex);
                        }
                        throw;
                    }
                    foreach (SearchResultEntry obj in searchResponse.Entries)
                    {
                        rowHandler(obj);
                    }
                    // A response without a paging control ends the loop. Otherwise its cookie is
                    // sent back with the next request, and an empty cookie means the last page has
                    // been read.
                    PageResultResponseControl pageResultResponseControl = Array.Find(searchResponse.Controls, (DirectoryControl control) => control is PageResultResponseControl) as PageResultResponseControl;
                    if (pageResultResponseControl == null)
                    {
                        break;
                    }
                    pageResultRequestControl.Cookie = pageResultResponseControl.Cookie;
                }
                while (pageResultRequestControl.Cookie.Length != 0);
            }
            finally
            {
                // The paging control is taken off the request whether the loop ends normally or by
                // an exception.
                directoryRequest.Controls.Remove(pageResultRequestControl);
            }
        }

        /// <summary>
        /// Reads one attribute from the entry returned by a base-scope search with no base DN and
        /// no filter, and returns its value; throws when that value is missing.
        /// </summary>
        private static string DetectBaseDn(ce.bxc conn)
        {
            DebugLog.hbj(az.ctz.Get(241709));
            string detectedDN = null;
            Search(conn, null, null, SearchScope.Base, new string[1] { az.ctz.Get(238160) }, delegate (SearchResultEntry entry)
            {
                detectedDN = GetAttributeValue(entry, az.ctz.Get(238160));
            });
            if (detectedDN != null)
            {
                DebugLog.hbj(az.ctz.Get(238189), detectedDN);
                return detectedDN;
            }
            throw new Exception(av.bwo.LdapCantDetectBaseDN);
        }
        #endregion

        #region LDAP Utility
        private static int IndexOfUnquoted(string value, char searched)
        {
            bool inQuotes = false;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (c == searched && !inQuotes)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Replaces backslash, asterisk, parentheses, NUL and slash with fixed strings and copies
        /// every other character unchanged; a null input gives a null result.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                switch (c)
                {
                    case '\\':
                        stringBuilder.Append(az.ctz.Get(241946));
                        continue;
                    case '*':
                        stringBuilder.Append(az.ctz.Get(241951));
                        continue;
                    case '(':
                        stringBuilder.Append(az.ctz.Get(241956));
                        continue;
                    case ')':
                        stringBuilder.Append(az.ctz.Get(241961));
                        continue;
                    case '\0':
                        stringBuilder.Append(az.ctz.Get(241966));
                        continue;
                    case '/':
                        stringBuilder.Append(az.ctz.Get(241971));
                        continue;
                }
                stringBuilder.Append(c);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Splits at commas that no backslash escapes, keeping the backslash and the escaped
        /// character, and drops empty parts; spaces are not trimmed. Example: OU=R\,D,DC=x gives
        /// OU=R\,D and DC=x. A trailing lone backslash is kept.
        /// </summary>
        private static string[] SplitDistinguishedName(string distinguishedName)
        {
            List<string> list = new List<string>();
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < distinguishedName.Length; i++)
            {
                char c = distinguishedName[i];
                if (c == '\\')
                {
                    stringBuilder.Append(c);
                    i++;
                    if (i < distinguishedName.Length)
                    {
                        stringBuilder.Append(distinguishedName[i]);
                    }
                }
                else if (c == ',')
                {
                    if (stringBuilder.Length != 0)
                    {
                        list.Add(stringBuilder.ToString());
                        stringBuilder.Length = 0;
                    }
                }
                else
                {
                    stringBuilder.Append(c);
                }
            }
            if (stringBuilder.Length != 0)
            {
                list.Add(stringBuilder.ToString());
                stringBuilder.Length = 0;
            }
            return list.ToArray();
        }
        #endregion

        #region Data utility
        /// <summary>
        /// Returns the first value passed through eq.xb.iyl, or null when the attribute is absent
        /// or has no values; a value that is not a string is passed to iyl as null.
        /// </summary>
        private static string GetAttributeValue(SearchResultEntry entry, string attributeName)
        {
            DirectoryAttribute directoryAttribute = entry.Attributes[attributeName];
            if (directoryAttribute == null || directoryAttribute.Count == 0)
            {
                return null;
            }
            return eq.xb.iyl(directoryAttribute[0] as string);
        }

        /// <summary>
        /// Returns null only when the attribute is absent. Otherwise it returns an array, possibly
        /// empty, of the values for which eq.xb.iyl returns non-null, with non-string values passed
        /// in as null.
        /// </summary>
        private static string[] GetAttributeValues(SearchResultEntry entry, string attributeName)
        {
            DirectoryAttribute directoryAttribute = entry.Attributes[attributeName];
            if (directoryAttribute == null)
            {
                return null;
            }
            List<string> list = new List<string>();
            for (int i = 0; i < directoryAttribute.Count; i++)
            {
                string text = eq.xb.iyl(directoryAttribute[i] as string);
                if (text != null)
                {
                    list.Add(text);
                }
            }
            return list.ToArray();
        }
        #endregion

        #region Helper types
        /// <summary>
        /// DN, name and optional description of one group as found by FetchGroups.
        /// </summary>
        private sealed class GroupEntry
        {
            public string DistinguishedName
            {
                get
                {
                    return distinguishedName;
                }
                set
                {
                    distinguishedName = value;
                }
            }
            private string distinguishedName;

            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                }
            }
            private string name;

            public string Description
            {
                get
                {
                    return description;
                }
                set
                {
                    description = value;
                }
            }
            private string description;
        }
        #endregion
    }
}
