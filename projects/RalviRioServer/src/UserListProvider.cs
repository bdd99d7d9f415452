/*
 * Builds the sorted list of directory users from the account database that MDaemonDatabase opens,
 * using the application path, code page and optional group filter in the property bag. When the
 * groups property is set, its space-separated names are looked up among the database's groups, and
 * only users in at least one group that was found are kept. Each user's SMTP addresses start with
 * the e-mail, followed by the aliases.
 */
using System;
using System.Collections.Generic;

internal static class UserListProvider
{
	public static List<DirectoryUser> GetUserList(PropertyBag prop)
	{
		String appPath = prop["public.ldap.mdaemon.appPath"];
		// A missing code page becomes 0.
		Int32 codePage = prop.ReadInt32("public.ldap.mdaemon.codePage") ?? 0;
		String groups = prop["public.ldap.mdaemon.groups"];

		List<DirectoryUser> list = new List<DirectoryUser>();
		using (MDaemonDatabase adapter = new MDaemonDatabase(appPath, codePage))
		{
			AccountDatabase db = adapter.GetAccountDatabase();

			// Authorized for all accounts?
			List<GroupInfo> authorizedGroups = null;
			// If the property is set but none of its names match a group, the list is empty, so no
			// user passes the filter. If the property is absent, every user is returned.
			if (groups != null)
			{
				authorizedGroups = new List<GroupInfo>();
				String[] arr = StringNormalizer.SafeSplit(groups, ' ');
				foreach (String group in arr)
				{
					GroupInfo info = db.Groups.Find(delegate (GroupInfo m) { return m.Name == group; });
					if (info != null)
					{
						authorizedGroups.Add(info);
					}
				}
			}

			foreach (UserInfo2 user in db.Users)
			{
				if (authorizedGroups == null || Intersects(user.Groups, authorizedGroups))
				{
					DirectoryUser m = new DirectoryUser();
					m.UserName = user.Email;
					m.FullName = user.FullName;
					// Holds the e-mail plus the aliases. For example, two aliases give three
					// addresses: the e-mail at index 0 and the aliases at 1 and 2.
					m.SmtpAddresses = new String[user.Aliases.Count + 1];
					m.SmtpAddresses[0] = user.Email;
					for (Int32 i = 0; i < user.Aliases.Count; i++)
					{
						m.SmtpAddresses[i + 1] = user.Aliases[i];
					}
					list.Add(m);
				}
			}
		}
		list.Sort();
		return list;
	}

	/// <summary>
	/// Compares groups with List.Contains, so it relies on GroupInfo's own equality.
	/// </summary>
	static Boolean Intersects(List<GroupInfo> list1, List<GroupInfo> list2)
	{
		return list1.FindIndex(delegate(GroupInfo m) { return list2.Contains(m); }) != -1;
	}
}
