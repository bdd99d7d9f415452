/*
 * Reads users and groups from Google's hosted directory through GoogleAppsClient, and each public
 * call opens and disposes its own client. When group names are configured, they are resolved to
 * IDs, member IDs are gathered into a set, and the full user list is filtered against that set;
 * otherwise every user is returned. Each user's addresses combine the primary email, the other
 * emails and both alias lists, lower-cased.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalviRio.Common.Types;
using RalviRio.Storage.DirectoryServices.GoogleApps;

namespace RalviRio.Storage.DirectoryServices
{
	public static class GoogleAppsSync
	{
		public static List<DirectoryUserInfo> GetUsersAndGroups(DirectorySyncProperties settings)
		{
			List<DirectoryUserInfo> result = new List<DirectoryUserInfo>();

			List<string> groupsFilter = new List<string>(RalviRio.Core.Helper.SplitAndTrim(settings.GetString(GoogleAppsSyncSettings.DomainGroups) ?? string.Empty, ','));
			if (groupsFilter.Count == 0)
			{
				groupsFilter = null;
			}

			using (GoogleAppsClient gc = InitializeGoogleAppsClient(settings))
			{
				List<string> groupIds = null;
				HashSet<string> uniqueUsers = null;

				if (groupsFilter != null)
				{
					groupIds = new List<string>();
					foreach (GoogleAppsGroup grp in gc.GroupsList())
					{
						// Exact, case-sensitive name match; matched names are removed, so whatever
						// remains is unmatched. For example, filter [Sales, Ops] with only Sales
						// in the directory leaves [Ops] and throws below.
						if (groupsFilter.IndexOf(grp.Name) != -1)
						{
							groupIds.Add(grp.Id);
							groupsFilter.Remove(grp.Name);
						}
					}

					if (groupIds.Count == 0)
					{
						groupIds = null;
					}

					if (groupsFilter.Count() > 0)
					{
						throw new Exception(ServerMessages.GroupsNotFound(RalviRio.Core.Helper.Join(groupsFilter.ToArray(), ',', true)));
					}
				}

				if (groupIds != null)
				{
					uniqueUsers = new HashSet<string>();
					foreach (string groupId in groupIds)
					{
						// GroupMembersList adds member IDs to the set; a true result discards the
						// set, so every user passes the filter below.
						if (gc.GroupMembersList(groupId, uniqueUsers))
						{
							uniqueUsers = null;
							break;
						}
					}
				}

				foreach (GoogleAppsUser gu in gc.UsersList())
				{
					DirectoryUserInfo ui = new DirectoryUserInfo();
					if (uniqueUsers == null || uniqueUsers.Contains(gu.Id))
					{
						ui.UserName = gu.PrimaryEmail.ToLowerInvariant();
						ui.FullName = gu.Name.FullName;
						// The set collapses the same address appearing in several sources.
						HashSet<string> smtpAddresses = new HashSet<string>();
						smtpAddresses.Add(gu.PrimaryEmail.ToLowerInvariant());
						if (gu.Emails != null)
						{
							smtpAddresses.UnionWith(gu.Emails.Select(x => x.Address.ToLowerInvariant()));
						}
						if (gu.Aliases != null)
						{
							smtpAddresses.UnionWith(gu.Aliases.Select(x => x.ToLowerInvariant()));
						}
						if (gu.NonEditableAliases != null)
						{
							smtpAddresses.UnionWith(gu.NonEditableAliases.Select(x => x.ToLowerInvariant()));
						}
						ui.SmtpAddresses = smtpAddresses.ToArray();
						result.Add(ui);
					}
				}
			}

			return result;
		}

		public static DirectoryGroupInfo[] GetGroups(DirectorySyncProperties settings)
		{
			List<DirectoryGroupInfo> result = new List<DirectoryGroupInfo>();

			using (GoogleAppsClient gc = InitializeGoogleAppsClient(settings))
			{
				foreach (GoogleAppsGroup group in gc.GroupsList())
				{
					DirectoryGroupInfo gi = new DirectoryGroupInfo();
					gi.Name = group.Name;
					gi.Description = group.Description;
					gi.UserCount = Convert.ToInt32(group.DirectMembersCount);
					result.Add(gi);
				}
			}

			return result.ToArray();
		}

		private static GoogleAppsClient InitializeGoogleAppsClient(DirectorySyncProperties settings)
		{
			string email = settings.GetString(GoogleAppsSyncSettings.Email);
			string domain = settings.GetString(GoogleAppsSyncSettings.Domain);
			string customerId = settings.GetStringOrDefault(GoogleAppsSyncSettings.CustomerId);

			GoogleAppsClient gc = new GoogleAppsClient();

			try
			{
				// If Initialize throws, the client is disposed before rethrowing; on success the
				// caller owns it and disposes it through its using block.
				gc.Initialize(email, domain, customerId);

				return gc;
			}
			catch (Exception)
			{
				RalviRio.Core.DisposeHelper.Dispose(ref gc);
				throw;
			}
		}
	}
}
