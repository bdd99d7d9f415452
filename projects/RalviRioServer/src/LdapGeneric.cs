/*
 * Reads LDAP settings from a PropertyBag and turns directory searches into lists of users and
 * groups for the application. It also checks credentials and builds a folder tree of the
 * containers under the naming context. Each public method gets a handle from
 * LdapConnectionPool.Bind inside a using block and sends every query through Search, which pages
 * the results and calls a callback for each entry. GetUserList first collects all users that match
 * the filter. If groups are configured, it then walks group membership breadth-first, including
 * nested groups, and keeps only the users it reaches. Attribute values pass through
 * StringNormalizer, and duplicate user or group names cause an exception.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using RalviRio.Storage.DirectoryServices;

internal static class LdapGeneric
{
	public static bool Authenticate(PropertyBag prop, string bindDN, string password)
	{
		try
		{
			// The handle is disposed at once, because a successful Bind is the whole check. Any
			// exception, including one from incomplete settings, is logged and gives false.
			using (LdapConnectionHandle ldap = LdapConnectionPool.Bind(prop, true, bindDN, password)) {}
			return true;
		}
		catch (Exception ex)
		{
		    Logger.Exception($"{nameof(LdapGeneric)}.{nameof(Authenticate)}", ex);
            return false;
		}
	}

	public static List<DirectoryUser> GetUserList(PropertyBag prop)
	{
		string baseDN = prop["public.ldap.generic.baseDN"];
		string directoryServicesFilter = prop["public.ldap.generic.filter"];
		string attrUserName = prop["public.ldap.generic.attr.userName"];
		// Only the exact value "1" turns this on.
		bool attrUserNameUseLocalPartOnly = prop.ReadString("public.ldap.generic.attr.userNameUseLocalPartOnly") == "1";
		string attrFullName = prop["public.ldap.generic.attr.fullName"];
		string[] attrSmtpAddresses = StringNormalizer.SafeSplit(prop["public.ldap.generic.attr.smtpAddresses"], ',');
		string groupsValue = prop["public.ldap.generic.groups"];
		string attrGroupMembers = prop["public.ldap.generic.attr.groupMembers"];
		string groupMemberSearchFilter = prop["public.ldap.generic.groupMemberSearchFilter"];
		// The user name attribute is required. Filtering by group also requires the member
		// attribute.
		if (attrUserName == null)
		{
			throw new Exception(SR.LdapSettingsIncomplete);
		}
		if (groupsValue != null && attrGroupMembers == null)
		{
			throw new Exception(SR.LdapSettingsIncomplete);
		}

		var dirUserList = new List<DirectoryUser>();
		using (LdapConnectionHandle ldap = LdapConnectionPool.Bind(prop, false, null, null))
		{
			if (baseDN == null)
			{
				// Without a configured base DN, the search starts at the server's default naming
				// context.
				baseDN = GetDefaultNamingContext(ldap);
			}
			var atts = new ArgumentList();
			// Adding without case makes an attribute listed in several settings be requested only
			// once.
			atts.AddIfNotInList(attrUserName, StringComparison.InvariantCultureIgnoreCase);
			if (attrFullName != null)
			{
				atts.AddIfNotInList(attrFullName, StringComparison.InvariantCultureIgnoreCase);
			}
			if (attrSmtpAddresses != null)
			{
				foreach (string attr in attrSmtpAddresses)
				{
					atts.AddIfNotInList(attr, StringComparison.InvariantCultureIgnoreCase);
				}
			}
			Search(ldap, baseDN, directoryServicesFilter, SearchScope.Subtree, atts.ToArray(), delegate(SearchResultEntry result)
			{
				string userName = GetString(result, attrUserName);
				if (userName != null)
				{
					var user = new DirectoryUser();
					user.UserName = userName.ToLowerInvariant();
					if (attrUserNameUseLocalPartOnly)
					{
						// An '@' inside double quotes is skipped. Example: "\"a@b\"@x.com" finds
						// index 5 and keeps "\"a@b\"". If the normalized local part is null, the
						// full name is kept.
						int atIdx = UnquotedIndexOf(user.UserName, '@');
						if (atIdx != -1)
						{
							string localPart = StringNormalizer.Normalize(user.UserName.Substring(0, atIdx));
							if (localPart != null)
							{
								user.UserName = localPart;
							}
						}
					}
					user.DistinguishedName = StringNormalizer.Normalize(result.DistinguishedName);
					if (attrFullName != null)
					{
						user.FullName = GetString(result, attrFullName);
					}
					var smtpAddresses = new ArgumentList();
					if (attrSmtpAddresses != null)
					{
						foreach (string attr in attrSmtpAddresses)
						{
							string[] validAddresses = GetStringArray(result, attr);
							if (validAddresses != null)
							{
								foreach (string validAddress in validAddresses)
								{
									int idx = validAddress.IndexOfAny(ColonAndDoubleQuote);
									if (idx != -1 && validAddress[idx] == ':')
									{
										// "proxyAddresses" or "targetAddress" attribute
										if (validAddress.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase))
										{
											string address = StringNormalizer.Normalize(validAddress.Substring(5).ToLowerInvariant());
											smtpAddresses.AddIfNotInList(address, StringComparison.Ordinal);
											// The upper-case prefix marks the primary address. It
											// is moved to index 0 even if it was added earlier as
											// a secondary address.
											if (validAddress.StartsWith("SMTP:", StringComparison.Ordinal))
											{
												// make sure it's is the first element
												int index = smtpAddresses.IndexOf(address, StringComparison.Ordinal);
												if (index != -1 && index != 0)
												{
													smtpAddresses.RemoveAt(index);
													smtpAddresses.Insert(0, address);
												}
											}
										}
									}
									else
									{
										// regular attribute
										smtpAddresses.AddIfNotInList(validAddress.ToLowerInvariant(), StringComparison.Ordinal);
									}
								}
							}
						}
					}
					if (smtpAddresses.Count > 0)
					{
						// SmtpAddresses stays unset when no address was found.
						user.SmtpAddresses = smtpAddresses.ToArray();
					}
					dirUserList.Add(user);
				}
			});

			if (groupsValue != null)
			{
				// We need this for quick DN searches of members in this list.
				Logger.Info("Building a dictionary with all ($) users in the defined scope...", dirUserList.Count);
				// Add throws if two users share a DN, ignoring case.
				var dirUserByDN = new Dictionary<string, DirectoryUser>(StringComparer.InvariantCultureIgnoreCase);
				foreach (DirectoryUser dirUser in dirUserList)
				{
					dirUserByDN.Add(dirUser.DistinguishedName, dirUser);
				}

				Logger.Info("Retrieving a list of all LDAP groups in the defined scope...");
				var ldapGroupList = GetLdapGroups(ldap, prop);
				Logger.Info("Building a dictionary with all $ LDAP groups...", ldapGroupList.Count);
				var ldapGroupByDN = new Dictionary<string, GroupInfo>(StringComparer.InvariantCultureIgnoreCase);
				foreach (GroupInfo ldapGroup in GetLdapGroups(ldap, prop))
				{
					ldapGroupByDN.Add(ldapGroup.DistinguishedName, ldapGroup);
				}

				Logger.Info("Filling a queue with all selected LDAP groups to visit...");
				var queue = new Queue<string>();
				// make sure that all configured group names actually exist in LDAP
				foreach (string groupName in StringNormalizer.SafeSplit(groupsValue, ','))
				{
					// Configured names are matched to group names ignoring case. One missing group
					// aborts the whole list.
					GroupInfo ldapGroup = ldapGroupList.Find(m => string.Compare(m.Name, groupName, StringComparison.InvariantCultureIgnoreCase) == 0);
					if (ldapGroup != null)
					{
						Logger.Info("* Enqueuing group $ ($)...", ldapGroup.DistinguishedName, ldapGroup.Name);
						queue.Enqueue(ldapGroup.DistinguishedName);
					}
					else
					{
						Logger.Error("LDAP group not found: $", groupName);
						throw new Exception(SR.LdapGroupNotFound(groupName));
					}
				}

				// usersToAdd removes users reached through several groups. visitedGroupSet and the
				// queue check stop loops such as group A containing B containing A.
				var usersToAdd = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
				var visitedGroupSet = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
				while (queue.Count != 0)
				{
					string groupDN = queue.Dequeue();
					visitedGroupSet.Add(groupDN);
					Logger.Info("Enumerating members in group $...", groupDN);

					var members = new HashSet<string>(StringComparer.Ordinal);
					// A base-scope search on the group's own DN reads only its member attribute.
					Search(ldap, groupDN, null, SearchScope.Base, new string[] { attrGroupMembers }, delegate(SearchResultEntry entry)
					{
						foreach (var memberDN in GetStringArray(entry, attrGroupMembers) ?? new string[0])
						{
							var member = StringNormalizer.Normalize(memberDN);
							if (member != null) members.Add(member);
						}
					});

					HashSet<string> memberDNs;
					// With a member search filter, member values are not used as DNs. Each value
					// is put into the filter, and the DNs of matching entries under baseDN are
					// used instead. Without the filter, the values themselves are taken as DNs.
					if (groupMemberSearchFilter != null && members.Count > 0)
					{
						memberDNs = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
						// For efficiency reasons, try to send fewer requests by joining searches of
						// several members in one request using the "|" operator.
						foreach (string filter in CreateMemberSearchFilters(members, groupMemberSearchFilter, 1024))
						{
							Search(ldap, baseDN, filter, SearchScope.Subtree, new string[0], delegate (SearchResultEntry entry)
							{
								memberDNs.Add(entry.DistinguishedName);
							});
						}
					}
					else
					{
						memberDNs = new HashSet<string>(members, StringComparer.InvariantCultureIgnoreCase);
					}
					members = null; // avoid more than one copy of the same data in memory

					foreach (string member in memberDNs)
					{
						string memberDN = StringNormalizer.Normalize(member);
						if (memberDN == null)
							continue;

						// A member counts only if it is a user from the first search or a known
						// group. A group is queued only once.
						if (dirUserByDN.ContainsKey(memberDN))
						{
							usersToAdd.Add(memberDN);
						}
						else if (ldapGroupByDN.ContainsKey(memberDN))
						{
							if (!visitedGroupSet.Contains(memberDN) && !queue.Contains(memberDN))
							{
								Logger.Info("* Enqueuing group $...", memberDN);
								queue.Enqueue(memberDN);
							}
						}
						else
						{
							Logger.Warn("The member $ is not a user or group in the defined scope. Skipping this member.", memberDN);
						}
					}
				}

				Logger.Info("Creating a list with $ users...", usersToAdd.Count);
				// The list is replaced by the users that were reached through groups.
				dirUserList.Clear();
				foreach (string distinguishedName in usersToAdd)
				{
					dirUserList.Add(dirUserByDN[distinguishedName]);
				}
			}
		}

	    // The neighbour check below finds duplicate user names only if DirectoryUser's ordering
	    // puts equal names next to each other.
	    dirUserList.Sort();
	    Logger.Info("Searching for duplicates (same RalviRio user name) in the created list...");
	    for (int i = 1; i < dirUserList.Count; i++)
	    {
	        if (string.Compare(dirUserList[i].UserName, dirUserList[i - 1].UserName, StringComparison.InvariantCultureIgnoreCase) == 0)
	        {
	            throw new Exception(SR.LdapDuplicateUserName(attrUserName, dirUserList[i - 1].UserName));
	        }
	    }

        return dirUserList;
	}

    /// <summary>
    /// For efficiency reasons, try to send fewer requests by joining searches for
    /// several members in one request using the "|" operator.
    /// </summary>
    private static List<string> CreateMemberSearchFilters(IEnumerable<string> members, string groupMemberSearchFilter, int maxLengthInChars)
    {
        // Returns the filters in batches. Every member gets the {member} template, and each batch
        // is joined with OR.
        if (members == null) throw new ArgumentNullException(nameof(members));
        if (groupMemberSearchFilter == null) throw new ArgumentNullException(nameof(groupMemberSearchFilter));

        // An LDAP search filter may look like this:
        //   (|(distinguishedName=CN=User One,OU=Users,DC=example,DC=local)(distinguishedName=CN=User Two,OU=Users,DC=example,DC=local))
        // We'll combine several such expressions within a big "pair" of parentheses.

        var result = new List<string>();
        var builder = new StringBuilder();  // contains multiple member group search expressions (in brackets)
        Action flushBuilder = () =>
        {
            if (builder.Length > 0)
            {
                result.Add("(|" + builder + ")"); // group expression
                builder.Length = 0;
            }
        };

        foreach (var member in members)
        {
            // Example: template "distinguishedName={member}" with member "CN=A(B)" gives
            // "(distinguishedName=CN=A\28B\29)".
            string memberFilter = "(" + groupMemberSearchFilter.Replace("{member}", EscapeForSearchFilter(member)) + ")";
            const int surroundingParenthesesLength = 3;  // (|xxx)
            // The 3 counts "(|" and ")". Example: with a limit of 1024 and member filters of 300
            // characters, three fit (903) and a fourth would make 1203, so the first three are
            // flushed. A single member over the limit still gets a filter of its own.
            if (surroundingParenthesesLength + builder.Length + memberFilter.Length > maxLengthInChars)
            {
                flushBuilder();
            }
            builder.Append(memberFilter);
        }

        // Flushes the last partial batch. With no members, the result is an empty list.
        flushBuilder();
        return result;
    }

    private static string GetDefaultNamingContext(LdapConnectionHandle ldap)
	{
		Logger.Info("Retrieving default naming context...");
		string defaultNamingContext = null;
		// A null base with Base scope reads the server's root entry, which carries
		// defaultNamingContext.
		Search(ldap, null, null, SearchScope.Base, new string[] { "defaultNamingContext" },
			delegate(SearchResultEntry entry)
			{
				defaultNamingContext = GetString(entry, "defaultNamingContext");
			});
		if (defaultNamingContext != null)
		{
			Logger.Info("The default naming context is $", defaultNamingContext);
			return defaultNamingContext;
		}
		throw new Exception(SR.LdapCantDetectBaseDN);
	}

    public static DirectoryGroup[] GetGroups(PropertyBag prop)
    {
        using (LdapConnectionHandle ldap = LdapConnectionPool.Bind(prop, false, null, null))
        {
            var list = GetLdapGroups(ldap, prop);
            var groups = new DirectoryGroup[list.Count];
            for (int i = 0; i < groups.Length; i++)
            {
                GroupInfo ldapGroup = list[i];
                // The group's DN is not passed on; only name and description are.
                groups[i] = new DirectoryGroup(ldapGroup.Name, ldapGroup.Description, null);
            }
            Array.Sort(groups, (a, b) => string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
            return groups;
        }
    }

    private class GroupInfo
    {
        public string DistinguishedName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public static BrowseTreeNode GetBaseDNBrowseTree(string serverName, string protocol, bool ignoreSslPolicyErrors, string userName, string password)
	{
		// Puts the arguments into temporary properties so that Bind can connect with values that
		// are not stored settings.
		var prop = new RecoveryProperties();
		prop.Write("public.ldap.generic.server", serverName);
		prop.Write("public.ldap.generic.protocol", protocol);
		prop.Write("public.ldap.generic.ignoreSslPolicyErrors", ignoreSslPolicyErrors ? "1" : "0");
		prop.Write("public.ldap.generic.userName", userName);
		prop.Write("public.ldap.generic.password", password);
		var root = new BrowseTreeNode();
		using (LdapConnectionHandle ldap = LdapConnectionPool.Bind(prop, false, null, null))
		{
			var namingContexts = new ArgumentList();
			// Only the default naming context is added, so the loop runs once.
			namingContexts.Add(GetDefaultNamingContext(ldap));
			foreach (var namingContext in namingContexts)
			{
				Logger.Info("Processing $...", namingContext);

				string displayName = DistinguishedNameToDisplayName(namingContext);
				Logger.Info("Generated display name $.", displayName);

				var dncRoot = root.CreateFolder(displayName);
				dncRoot.Key = namingContext;

				Logger.Info("Recursively searching for organizationalUnit or container objects...");
				Search(ldap, namingContext, "(|(objectClass=organizationalUnit)(objectClass=container))", SearchScope.Subtree, new string[] { "ou", "cn" }, delegate(SearchResultEntry entry)
				{
					string dn = entry.DistinguishedName;
					string ou = GetString(entry, "ou");
					string cn = GetString(entry, "cn");
					Logger.Info("Found entry with DN = $, OU = $, CN = $", dn, ou, cn);

					if (dn.EndsWith("," + namingContext, StringComparison.InvariantCultureIgnoreCase))
					{
						// Example: for the naming context "DC=example,DC=local" and the DN
						// "OU=Sales,OU=Users,DC=example,DC=local", the suffix is cut off. The
						// rest, ["OU=Sales","OU=Users"], is reversed and nested as Users, then
						// Sales. The display text prefers cn, then ou, then the folder name.
						string[] components = SplitDistinguishedName(dn.Substring(0, dn.Length - 1 - namingContext.Length));
						Array.Reverse(components);
						var folder = dncRoot;
						foreach (string component in components)
						{
							folder = folder.CreateFolder(component);
						}
						folder.OverrideDisplayText = cn ?? ou ?? folder.Name;
						folder.Key = dn;
					}
					else
					{
						Logger.Warn("The distinguished name cannot be found or it doesn't end with the default naming context.");
					}
				});
			}
		}
		root.Sort(delegate(BrowseTreeNode a, BrowseTreeNode b)
		{
			return string.Compare(a.DisplayText, b.DisplayText, StringComparison.CurrentCultureIgnoreCase);
		}, true);
		return root;
	}

	/// <summary>
	/// Keeps the value of each component and joins them with dots. Example: "DC=example,DC=local"
	/// becomes "example.local".
	/// </summary>
	private static string DistinguishedNameToDisplayName(string distinguishedName)
	{
		var sb = new StringBuilder();
		foreach (string component in SplitDistinguishedName(distinguishedName))
		{
			if (sb.Length != 0)
			{
				sb.Append('.');
			}
			int idx = component.IndexOf('=');
			if (idx != -1)
			{
				sb.Append(component.Substring(idx + 1));
			}
			else
			{
				sb.Append(component);
			}
		}
		return sb.ToString();
	}

	private static List<GroupInfo> GetLdapGroups(LdapConnectionHandle ldap, PropertyBag prop)
	{
		string baseDN = prop["public.ldap.generic.baseDN"];
		string directoryServicesFilter = prop.ReadString("public.ldap.generic.groupsFilter");
		string attrGroupName = prop.ReadString("public.ldap.generic.attr.groupName");
		string attrGroupDescription = prop.ReadString("public.ldap.generic.attr.groupDescription");
		// Reading groups requires both a group filter and a name attribute.
		if (directoryServicesFilter == null || attrGroupName == null)
		{
			throw new Exception(SR.LdapSettingsIncomplete);
		}

		var result = new List<GroupInfo>();
		if (baseDN == null)
		{
			baseDN = GetDefaultNamingContext(ldap);
		}
		var atts = new ArgumentList();
		atts.AddIfNotInList(attrGroupName, StringComparison.InvariantCultureIgnoreCase);
		if (attrGroupDescription != null)
		{
			atts.AddIfNotInList(attrGroupDescription, StringComparison.InvariantCultureIgnoreCase);
		}
		Search(ldap, baseDN, directoryServicesFilter, SearchScope.Subtree, atts.ToArray(),
			delegate(SearchResultEntry entry)
			{
				string groupName = GetString(entry, attrGroupName);
				if (groupName != null)
				{
					string groupDescription = attrGroupDescription != null ? GetString(entry, attrGroupDescription) : null;
					result.Add(new GroupInfo { DistinguishedName = entry.DistinguishedName, Name = groupName, Description = groupDescription });
				}
			});

		// let's see if there are any duplicated group names
		result.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
		// The list was sorted by name ignoring case, so duplicates sit next to each other and the
		// first pair throws.
		for (int i = 1; i < result.Count; i++)
		{
			if (string.Compare(result[i].Name, result[i - 1].Name, StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				throw new Exception(SR.LdapDuplicateGroupName(attrGroupName, result[i - 1].Name));
			}
		}
		return result;
	}

	private static void Search(LdapConnectionHandle ldap, string distinguishedName, string ldapFilter, SearchScope searchScope, string[] attributeList, Action<SearchResultEntry> fn)
	{
		Logger.Info("Performing LDAP search. Distinguished Name: $, LDAP Filter: $, Search Scope: $, Attributes: [$]", distinguishedName, ldapFilter, searchScope, StringNormalizer.SafeJoin(attributeList ?? new string[0], ',', true));

		var searchRequest = new SearchRequest(
			distinguishedName,    // base dn to search in
			ldapFilter,           // ldap search filter
			searchScope,          // Scope
			attributeList
		);

		/* for paged searching, create paging-control */
		var pagedResultControl = new PageResultRequestControl(1000);
		searchRequest.Controls.Add(pagedResultControl);
		try
		{
			while (true)
			{
				SearchResponse response;
				try
				{
					response = (SearchResponse)ldap.SendRequest(searchRequest);
				}
				catch (DirectoryOperationException e)
				{
					if (e.Response != null && e.Response.ResultCode == ResultCode.NoSuchObject)
					{
						// Adds a message for the user to a NoSuchObject error and keeps the
						// original as the inner exception.
						throw new Exception(e.Message + " " + SR.LdapDirOpExNoSuchObjectSuffix, e);
					}
					throw;
				}
				foreach (SearchResultEntry entry in response.Entries)
				{
					fn(entry);
				}
				var pagedResultResponse = Array.Find(response.Controls, m => m is PageResultResponseControl) as PageResultResponseControl;
				// A response without a paging control is treated as the only page. An empty cookie
				// marks the last page.
				if (pagedResultResponse == null)
				{
					break;
				}
				pagedResultControl.Cookie = pagedResultResponse.Cookie;
				if (pagedResultControl.Cookie.Length == 0)
				{
					break;
				}
			}
		}
		finally
		{
			searchRequest.Controls.Remove(pagedResultControl);
		}
	}

	/// <summary>
	/// Lets the address parser see whether ':' or '"' comes first.
	/// </summary>
	private static readonly char[] ColonAndDoubleQuote = new char[] { ':', '"' };

	/// <summary>
	/// Returns the first index of value outside double-quoted sections, or -1. Each '"' switches
	/// the quoted state.
	/// </summary>
	private static int UnquotedIndexOf(string str, char value)
	{
		bool quoteSeen = false;
		for (int i = 0; i < str.Length; i++)
		{
			char currentChar = str[i];
			if (currentChar == '"')
			{
				quoteSeen = !quoteSeen;
			}
			else if (currentChar == value && !quoteSeen)
			{
				return i;
			}
		}
		return -1;
	}

	private static string EscapeForSearchFilter(string str)
	{
		if (str == null)
		{
			return null;
		}
		var sb = new StringBuilder();
		foreach (char ch in str)
		{
			switch (ch)
			{
				// https://msdn.microsoft.com/en-us/library/aa746475.aspx
				case '\\': sb.Append(@"\5c"); break; // \ (backslash)  
				case '*': sb.Append(@"\2a"); break; // * (asterisk)  
				case '(': sb.Append(@"\28"); break; // ( (left parenthesis)  
				case ')': sb.Append(@"\29"); break; // ) (right parenthesis)  
				case '\0': sb.Append(@"\00"); break; // NUL (null character)  
				// Example: "a*b" becomes "a\2ab". The forward slash is escaped as well.
				case '/': sb.Append(@"\2f"); break; //  (forward slash)
				default: sb.Append(ch); break;
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Splits on commas that are not escaped. A backslash and the next character are copied
	/// unchanged, and empty components are dropped. Example: "CN=Doe\, Jane,OU=Users" gives
	/// ["CN=Doe\, Jane","OU=Users"].
	/// </summary>
	private static string[] SplitDistinguishedName(string distinguishedName)
	{
		var results = new List<string>();
		var sb = new StringBuilder();
		for (int i = 0; i < distinguishedName.Length; i++)
		{
			char ch = distinguishedName[i];
			if (ch == '\\')
			{
				sb.Append(ch);
				i++;
				if (i < distinguishedName.Length)
				{
					sb.Append(distinguishedName[i]);
				}
			}
			else if (ch == ',')
			{
				if (sb.Length != 0)
				{
					results.Add(sb.ToString());
					sb.Length = 0;
				}
			}
			else
			{
				sb.Append(ch);
			}
		}
		if (sb.Length != 0)
		{
			results.Add(sb.ToString());
			sb.Length = 0;
		}
		return results.ToArray();
	}

	private static string GetString(SearchResultEntry result, string name)
	{
		DirectoryAttribute attribute = result.Attributes[name];
		if (attribute == null || attribute.Count == 0)
		{
			return null;
		}
		// Only the first value is read. A value that is not a string becomes null before it is
		// normalized.
		return StringNormalizer.Normalize(attribute[0] as string);
	}

	private static string[] GetStringArray(SearchResultEntry result, string name)
	{
		DirectoryAttribute attribute = result.Attributes[name];
		if (attribute == null)
		{
			// Returns null when the attribute is missing, and an empty array when it exists but no
			// value survives normalization. This is why callers use ?? or check for null.
			return null;
		}
		var list = new List<string>();
		for (int i = 0; i < attribute.Count; i++)
		{
			string value = StringNormalizer.Normalize(attribute[i] as string);
			if (value != null)
			{
				list.Add(value);
			}
		}
		return list.ToArray();
	}
}
