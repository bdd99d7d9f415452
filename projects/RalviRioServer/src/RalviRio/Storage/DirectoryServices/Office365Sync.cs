/*
 * Reads users and groups from Microsoft Graph so that matching archive users can be created. Each
 * static entry point builds a one-use instance that holds the settings and the credential. Every
 * Graph request goes through InvokeWithRetryOnAADTokenFail, which creates the shared client lazily
 * and rebuilds it after certain certificate errors. User sync either takes every tenant user or
 * resolves the configured group names to IDs and walks their nested membership. Both paths filter
 * by Exchange plan and account state, dedupe by lower-cased user principal name, and build address
 * lists with GetSmtpAddresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Graph;
using Microsoft.Graph.Auth;
using Microsoft.Identity.Client;

using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Storage.DirectoryServices.AzureActiveDirectory;

namespace RalviRio.Storage.DirectoryServices
{
	public sealed partial class Office365Sync
	{
		/// <summary>
		/// A fresh instance per call means the Graph client and its token are never reused between
		/// calls.
		/// </summary>
		public static List<DirectoryUserInfo> GetUsersAndGroups(DirectorySyncProperties prop, DirectoryCredential credential)
		{
			Office365Sync sync = new Office365Sync(prop, credential);
			return sync.GetUsersAndGroups();
		}

		public static DirectoryGroupInfo[] GetGroups(DirectorySyncProperties prop, DirectoryCredential credential)
		{
			Office365Sync sync = new Office365Sync(prop, credential);
			return sync.GetGroups();
		}

		private readonly DirectorySyncProperties _prop;
		private readonly DirectoryCredential _credential;
		/// <summary>
		/// Null until the first request; set back to null to force a rebuild after a matching
		/// certificate failure.
		/// </summary>
		private GraphServiceClient _g;

		private Office365Sync(DirectorySyncProperties prop, DirectoryCredential credential)
		{
			_prop = prop;
			_credential = credential;
		}

		private List<DirectoryUserInfo> GetUsersAndGroups()
		{
			// A missing DomainGroups setting becomes an empty string, so with no group names
			// configured every tenant user is considered.
			List <string> groups = new List<string>(RalviRio.Core.Helper.SplitAndTrim(_prop.GetString(AzureActiveDirectorySyncProperties.DomainGroups) ?? string.Empty, ','));

			if (groups.Count > 0)
			{
				return GetGroupsAndUsers(groups);
			}

			return GetAllUsers();
		}

		private RalviRio.Common.Types.DirectoryGroupInfo[] GetGroups()
		{
			List<DirectoryGroupInfo> lst = new List<DirectoryGroupInfo>();

			foreach (Group grp in InternalGetGroups())
			{
				DirectoryGroupInfo gi = new DirectoryGroupInfo()
				{
					Name = grp.DisplayName,
					Description = grp.Description
				};
				lst.Add(gi);
			}
			lst.Sort();
			return lst.ToArray();
		}

		private List<DirectoryUserInfo> GetAllUsers()
		{
			// Defaults are used when a setting is absent: disabled-user filtering is off and the
			// Exchange plan check is on.
			bool syncDisabledUsers = _prop.GetBoolean(AzureActiveDirectorySyncProperties.SyncDisabledUsers) ?? false;
			bool syncExchangeOnlineUsers = _prop.GetBoolean(AzureActiveDirectorySyncProperties.SyncExchangeOnlineUsers) ?? true;
			List<DirectoryUserInfo> uinfos = new List<DirectoryUserInfo>();

			foreach (Microsoft.Graph.User u in InternalGetUsers())
			{
				// Users without an enabled Exchange plan are skipped while that setting is on,
				// which it is by default.
				if (syncExchangeOnlineUsers &&!IsExchangeOnlineUser(u))
				{
					continue;
				}

				// While SyncDisabledUsers is true, accounts whose AccountEnabled is false or
				// unknown (null) are skipped.
				if (syncDisabledUsers && u.AccountEnabled != true)
				{
					continue;
				}

				// Dedupes by lower-cased principal name with a linear search, so the first
				// matching user wins.
				DirectoryUserInfo uinfo = uinfos.FirstOrDefault(x => x.UserName == u.UserPrincipalName.ToLowerInvariant());

				if (uinfo == null)
				{
					uinfo = new DirectoryUserInfo()
					{
						UserName = u.UserPrincipalName.ToLowerInvariant(),
						FullName = u.DisplayName,
						SmtpAddresses = GetSmtpAddresses(u.Mail, u.OtherMails, u.ProxyAddresses)
					};

					uinfos.Add(uinfo);
				}

			}

			return uinfos;
		}

		private List<DirectoryUserInfo> GetGroupsAndUsers(List<string> groups)
		{
			bool syncDisabledUsers = _prop.GetBoolean(AzureActiveDirectorySyncProperties.SyncDisabledUsers) ?? false;
			bool syncExchangeOnlineUsers = _prop.GetBoolean(AzureActiveDirectorySyncProperties.SyncExchangeOnlineUsers) ?? true;
			List <DirectoryUserInfo> result = new List<DirectoryUserInfo>();
			// Throws if any configured name has no matching group, so one unknown name stops the
			// whole sync.
			List<string> groupIDs = GetGroupIDs(groups);

			foreach(string groupId in groupIDs)
			{
				// The visited set is fresh for each configured group, so a user reached through
				// two groups is returned twice and collapsed by the name check below.
				foreach(Microsoft.Graph.User u in GetUsers(groupId, true))
				{
					if (syncExchangeOnlineUsers && !IsExchangeOnlineUser(u))
					{
						continue;
					}

					if (syncDisabledUsers && u.AccountEnabled != true)
					{
						continue;
					}

					DirectoryUserInfo uinfo = result.FirstOrDefault(x => x.UserName == u.UserPrincipalName.ToLowerInvariant());

					if (uinfo == null)
					{
						uinfo = new DirectoryUserInfo()
						{
							UserName = u.UserPrincipalName.ToLowerInvariant(),
							FullName = u.DisplayName,
							SmtpAddresses = GetSmtpAddresses(u.Mail, u.OtherMails, u.ProxyAddresses)
						};

						result.Add(uinfo);
					}
				}
			}

			return result;
		}

		private List<string> GetGroupIDs(List<string> groups)
		{
			// Precondition: callers must pass at least one group name.
			if (groups == null || groups.Count == 0)
			{
				throw new InvalidOperationException(@"GetGroupIDs() must be called with a valid group list.");
			}

			List <string> result = new List<string>();

			// All groups are fetched once and matched by exact, case-sensitive display name; if
			// two groups share a name, the first one listed is used.
			var ig = InternalGetGroups();
			foreach (var groupName in groups)
			{
				var g = ig.FirstOrDefault(x => x.DisplayName == groupName);

				if (g != null)
				{
					result.Add(g.Id);
				}
				else
				{
					throw new ServerException(ServerMessages.GroupNotFound(groupName));
				}
			}

			return result;
		}

		private IEnumerable<Group> InternalGetGroups()
		{
			return InvokeWithRetryOnAADTokenFail<Group>(client =>
			{
				List<Group> lst = new List<Group>();

				// Follows NextPageRequest until it is null. The full list is built inside the
				// retry wrapper, so a retried token failure restarts paging from the first page.
				IGraphServiceGroupsCollectionRequest req = client.Groups.Request();

				do
				{
					IGraphServiceGroupsCollectionPage gcp = req.GetAsync().RunSync();
					lst.AddRange(gcp);
					req = gcp.NextPageRequest;

				} while (req != null);

				return lst;
			});
		}

		private IEnumerable<Microsoft.Graph.User> GetUsers(string grpId, bool doRecurse)
		{
			HashSet<Microsoft.Graph.User> activeUsers = new HashSet<Microsoft.Graph.User>();
			HashSet<string> visitedGroups = new HashSet<string>();

			GetUsers(grpId, visitedGroups, activeUsers, doRecurse);

			return activeUsers;
		}

		private void GetUsers(string grpId, HashSet<string> visitedGroups, HashSet<Microsoft.Graph.User> users, bool doRecurse)
		{
			// Add returns false for a group already walked, which ends cycles. For example, if A
			// contains B and B contains A, walking A marks A, walking B marks B, and the return to
			// A stops here.
			if (!visitedGroups.Add(grpId))
			{
				return;
			}

			// Each group's member fetch is retried on its own, so earlier groups are not fetched
			// again.
			IEnumerable<DirectoryObject> members2 = InvokeWithRetryOnAADTokenFail<DirectoryObject>(client => GetGroupMembers(client, grpId));
			HashSet<string> subGroups = new HashSet<string>();
			foreach (DirectoryObject dobj in members2)
			{
				if (doRecurse)
				{
					// Nested group IDs are gathered only when recursing; otherwise members of
					// nested groups are ignored.
					if (dobj is Microsoft.Graph.Group grp)
					{
						subGroups.Add(grp.Id);
					}
				}

				if (dobj is Microsoft.Graph.User user)
				{
					users.Add(user);
				}
			}

			// Subgroups are walked depth-first, after the current group's member list has been
			// fully read.
			if (doRecurse && subGroups.Count > 0)
			{
				foreach (string g in subGroups)
				{
					GetUsers(g, visitedGroups, users, true);
				}
			}
		}

		private IEnumerable<DirectoryObject> GetGroupMembers(GraphServiceClient client, string subGroup)
		{
			List<DirectoryObject> lst = new List<DirectoryObject>();

			// Requests the same property list as InternalGetUsers, so assignedPlans and the
			// address fields are present for IsExchangeOnlineUser and GetSmtpAddresses.
			IGroupMembersCollectionWithReferencesRequest req = client.Groups[subGroup].Members.Request().Select(@"id, displayName, userPrincipalName, accountEnabled, mail, otherMails, proxyAddresses, assignedPlans");

			do
			{
				IGroupMembersCollectionWithReferencesPage gmc = req.GetAsync().RunSync();
				// Only users and groups are kept; any other member object type is dropped.
				lst.AddRange(gmc.Where(x => (x is Microsoft.Graph.User || x is Microsoft.Graph.Group)));
				req = gmc.NextPageRequest;

			} while (req != null);

			return lst;
		}

		private IEnumerable<Microsoft.Graph.User> InternalGetUsers()
		{
			return InvokeWithRetryOnAADTokenFail<Microsoft.Graph.User>(client =>
			{
				List<Microsoft.Graph.User> lst = new List<Microsoft.Graph.User>();

				IGraphServiceUsersCollectionRequest req = client.Users.Request().Select(@"id, displayName, userPrincipalName, accountEnabled, mail, otherMails, proxyAddresses, assignedPlans");

				do
				{
					IGraphServiceUsersCollectionPage gcu = req.GetAsync().RunSync();
					lst.AddRange(gcu);
					req = gcu.NextPageRequest;

				} while (req != null);

				return lst;
			});
		}

		/// <summary>
		/// Runs the request with the shared client. After the listed cryptographic error codes it
		/// clears the client and retries up to three times, four attempts in all. MSAL service
		/// errors are logged and rethrown as ServerException with the MSAL message, and anything
		/// else is rethrown unchanged.
		/// </summary>
		private IEnumerable<T0> InvokeWithRetryOnAADTokenFail<T0>(Func<GraphServiceClient, IEnumerable<T0>> sms)
		{
			int retries = 0;

			while (true)
			{
				try
				{
					if (_g == null)
					{
						_g = GetGraphServiceClient(_credential);
					}

					return sms.Invoke(_g);
				}
				catch (ServiceException se)
				{
					if (se.InnerException is AuthenticationException aex
						&& aex.InnerException is CryptographicException cex
						&& (cex.HResult == -2146893802 || cex.HResult == -2146893798))
					{
						retries++;

						if (retries > 3)
						{
							throw;
						}

						// Clearing the client makes the next loop rebuild it through
						// GetGraphServiceClient with a new confidential client application.
						_g = null;
						continue;
					}

					if (se.InnerException is AuthenticationException ex
						&& ex.InnerException is MsalServiceException msex)
					{
						ServerLog.LogException(se);
						throw new ServerException(msex.Message, se);
					}

					throw;
				}
			}
		}

		/// <summary>
		/// Builds a lower-cased, duplicate-free list: QSMTP-prefixed proxy addresses first, then
		/// the primary mail, then otherMails. For example, proxies [QSMTP+a, QSMTPU+b] with mail c
		/// give [b, a, c]. Returns null rather than an empty array when nothing is found.
		/// </summary>
		private string[] GetSmtpAddresses(string primary, IEnumerable<string> otherMails, IEnumerable<string> proxyAddresses)
		{
			List<string> result = new List<string>();
			// proxy addresses 
			if (proxyAddresses != null)
			{
				// The QSMTP prefix is matched case-insensitively; all other proxy types are
				// ignored.
				IEnumerable<string> proxyAddrs = proxyAddresses.Where(x => x.StartsWith(QSMTP, StringComparison.OrdinalIgnoreCase));
				foreach (string smtp in proxyAddrs)
				{
					string s = RalviRio.Core.Helper.StringWithNullForEmpty(
						smtp.Substring(QSMTP.Length).ToLowerInvariant());

					// Remainders that the helper maps to null are dropped, as are addresses
					// already listed.
					if (s != null && !result.Contains(s))
					{
						// Only an ordinal QSMTPU match goes to the front; if several match, the
						// last one seen ends up first.
						if (smtp.StartsWith(QSMTPU, StringComparison.Ordinal))
						{
							result.Insert(0, s);
						}
						else
						{
							result.Add(s);
						}
					}
				}
			}
			// The primary mail follows the proxies and is added only if a proxy entry did not
			// already list it.
			primary = RalviRio.Core.Helper.StringWithNullForEmpty(primary);
			if (primary != null)
			{
				string s = primary.ToLowerInvariant();
				if (!result.Contains(s))
				{
					result.Add(s);
				}
			}
			if (otherMails != null)
			{
				IEnumerable<string> otherMailsLower = otherMails.Select(x => RalviRio.Core.Helper.StringWithNullForEmpty(x.ToLowerInvariant()));
				foreach (string s in otherMailsLower)
				{
					if (s != null && !(result.Contains(s)))
					{
						result.Add(s);
					}
				}
			}


			if (result.Count > 0)
			{
				return result.ToArray();
			}

			return null;
		}

		private GraphServiceClient GetGraphServiceClient(DirectoryCredential credentials)
		{
			AzureActiveDirectoryCredentials adc = credentials.As<AzureActiveDirectoryCredentials>();

			IConfidentialClientApplication aad = ConfidentialClientApplicationBuilder
.Create(adc.ApplicationId)
.WithTenantId(adc.TenantId)
.WithCertificate(adc.Certificate)
.Build();

			// The .default scope with a certificate credential requests the application
			// permissions granted to the app, without any signed-in user.
			GraphServiceClient c = new GraphServiceClient(new ClientCredentialProvider(aad, @"https://graph.microsoft.com/.default"));
			c.BaseUrl = "https://graph.microsoft.com/v1.0";

			return c;
		}

		private bool IsExchangeOnlineUser(Microsoft.Graph.User user)
		{
			if (user.AssignedPlans != null)
			{
				// Matches plans whose service is exchange and whose status is enabled, ignoring
				// case; a user with no plan list fails the check.
				return user.AssignedPlans.Any(x =>
					x.Service.ToLowerInvariant() == @"exchange"
					&& x.CapabilityStatus.ToLowerInvariant() == @"enabled");
			}

			return false;
		}
	}
}
