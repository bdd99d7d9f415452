/*
 * Records audited administrator actions, pages through the audit log, syncs archive users with a
 * directory, tests logons and OpenID Connect sign-in, and opens Active Directory or LDAP contexts.
 * DoesEventAllowAction decides whether an action is recorded, and LogEvent then writes it as
 * name/value pairs followed by the caller's IP address, machine and user agent. Directory sync
 * reads the directory users and archive users from one borrowed database and then creates, updates
 * or deletes accounts. Only a real sync holds m_UsersUpdateLockObject; a preview computes the same
 * states without writing. Nearly every entry point first calls session.EnsureIsAdmin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Authentication;
using System.Threading;
using System.Web;
using RalviRio.Common;
using RalviRio.Common.Communication;
using RalviRio.Common.IO;
using RalviRio.Common.Types;
using RalviRio.Common.Utility;
using RalviRio.Core;
using RalviRio.Core.Security;
using RalviRio.ServiceFoundation.Authentication;
using RalviRio.ServiceFoundation.Manager;
using RalviRio.Storage;
using RalviRio.Storage.Azure;
using RalviRio.Storage.DirectoryServices;
using RalviRio.Storage.DirectoryServices.LdapGeneric;
using RalviRio.Storage.KeyValue;
using RalviRio.Uptime;
using IdentityModel.Client;
using System.Globalization;
using System.Text;
using RalviRio.Framework.Agents;
using System.Net;
using RalviRio.Storage.Index.Lucene;
using System.DirectoryServices;
using System.Web.Security;
using RalviRio.Classification.Recognizers;
using RalviRio.Classification;
using RalviRio.Core.Utility;
using System.Web.UI;
using RalviRio.ApplicationServer.Wcf;
using RalviRio.Framework;
using RalviRio.Service.PortAccess;
using RalviRio.Service.Gateway;
using System.Net.Http;
using RalviRio.BusinessLogic;
using RalviRio.Storage.Log;
using RalviRio.Common.Internal;
using RalviRio.Storage.Globals;
using System.Data;

namespace RalviRio.ServiceFoundation
{
	public sealed partial class RalviRioServiceFoundation : IDisposable, IRalviRioService<ISessionInfo>, IAuditEventProcessor
	{
		/// <summary>
		/// Checks run in a fixed order and the first match wins. Home products never record events,
		/// and an event whose Usage lacks the current edition is never recorded. Admins always
		/// pass, except for MessageRetrieveContent, as do service-provider-prefixed accounts and
		/// events that are locked on. Only after that are the configured settings consulted. In
		/// this file the result only decides whether LogEvent is called.
		/// </summary>
		private bool DoesEventAllowAction(ISessionInfo session, AuditEventType eventType)
		{
			if(m_ServiceEnvironment.ProductType == ProductType.Home)
			{
				return false;
			}

			AuditEventInfo ei = AuditEventInfos.Get(eventType);
			if(m_ServiceEnvironment.ProductType == ProductType.ServiceProviderEdition)
			{
				if((ei.Usage & AuditEventUsage.ServiceProviderEdition) != AuditEventUsage.ServiceProviderEdition)
				{
					return false;
				}
			}
			else
			{
				if((ei.Usage & AuditEventUsage.ServiceEdition) != AuditEventUsage.ServiceEdition)
				{
					return false;
				}
			}

			// For an admin, MessageRetrieveContent falls through to the later checks, so it is
			// recorded only if the user has the prefix, the event is locked on, or the settings
			// enable it.
			if(session.Session.UserIsAdmin && !eventType.In(AuditEventType.MessageRetrieveContent))
			{
				return true;
			}

			if(m_ServiceEnvironment.ProductType == ProductType.ServiceProviderEdition && session.Session.UserName.StartsWith(Translatables.ServiceProviderPrefix, StringComparison.Ordinal))
			{
				return true;
			}

			if(ei.IsEnabledLocked)
			{
				return true;
			}

			// Runs only on this last path, so the earlier returns never touch the audit
			// configuration before m_AuditSettings is read.
			ReloadAuditConfiguration();

			return Array.IndexOf(m_AuditSettings.EnabledEventTypes, eventType) != -1;
		}

		bool IRalviRioService<ISessionInfo>.DoesEventAllowAction(ISessionInfo session, AuditEventType eventType)
		{
			return DoesEventAllowAction(session, eventType);
		}

		/// <summary>
		/// path and description are parallel arrays: both must be non-null and the same length, and
		/// path must be non-empty. Only the path entries are validated one by one. startedBy 'E'
		/// maps to an export run and 'I' or 'B' to an archive run. Any other character passes the
		/// argument checks and the admin check, then throws InvalidOperationException.
		/// </summary>
		void IRalviRioService<ISessionInfo>.LogProfileRun(ISessionInfo session, bool success, char startedBy, string[] path, string[] description)
		{
			startedBy.EnsureArgumentNotDefault("startedBy");
			
			if(path == null)
			{
				throw new ArgumentNullException(Translatables.ProfilePath);
			}

			if(path.Length == 0)
			{
				throw new ArgumentOutOfRangeException(Translatables.ProfilePath);
			}

			if(description == null)
			{
				throw new ArgumentNullException(Translatables.ProfileDescription);
			}

			if(description.Length != path.Length)
			{
				throw new ArgumentOutOfRangeException(Translatables.ProfileDescription);
			}

			foreach(string p in path)
			{
				p.EnsureArgument(Translatables.ProfilePath);
			}

			session.EnsureIsAdmin();

			AuditEventType eventType;
			switch(startedBy)
			{
				case 'E':
					eventType = AuditEventType.ProfileRunExp;
					break;
				case 'I':
				case 'B':
					eventType = AuditEventType.ProfileRunArc;
					break;
				default:
					throw new InvalidOperationException();
			}

			if(DoesEventAllowAction(session, eventType))
			{
				// Pairs are flattened in order because LogEvent reads them as name, value. For
				// example, path {"A","B"} with description {"x","y"} gives ["A","x","B","y"], so
				// each path becomes a parameter name and its description becomes the value.
				ArrayList arguments = new ArrayList();

				for(int i = 0; i < path.Length; ++i)
				{
					arguments.Add(path[i]); // Profile[i]-Path
					arguments.Add(description[i]); // Profile[i]-Description
				}

				// Passes null for the database, so LogEvent borrows its own, and the caller's
				// success flag is recorded as given.
				LogEvent(session, eventType, success, null, arguments.ToArray());
			}
		}

		/// <summary>
		/// Collects matching events from Walk until pageSize is reached, then sorts the page by
		/// Number. completed is false whenever the page filled up. That includes the case where
		/// exactly pageSize events existed. A pageSize of zero or less stops after the first event.
		/// The service batch is ended in finally even if the walk throws.
		/// </summary>
		AuditEvent[] IRalviRioService<ISessionInfo>.GetAuditLogInterval(ISessionInfo session, Guid guid, DateTime begin, DateTime end, string triggeredBy, string eventType, bool? success, int pageSize, out bool completed)
		{
			triggeredBy.EnsureArgumentOrNull(Translatables.AuditTriggeredBy);
			eventType.EnsureIdentifierOrNull(Translatables.AuditEventType);

			session.EnsureIsAdmin();

			Terminal.BeginServiceBatch(guid);

			try
			{
				List<AuditEvent> targetList = new List<AuditEvent>();

				using(BorrowedDatabase dbase = BorrowDatabase(Translatables.AuditAction))
				{
					// A local is used because an out parameter cannot be used inside an anonymous
					// method, so the callback records the cutoff here and it is copied to
					// completed afterwards.
					Boolean completedProzessorRun = true;

					dbase.Instance.Walk(begin, end, triggeredBy, eventType, success, delegate(AuditEvent e)
					{
						targetList.Add(e);

						if(targetList.Count >= pageSize)
						{
							completedProzessorRun = false;
							// Returning false once the page is full ends the walk, and the local
							// flag marks the result as incomplete.
							return false;
						}
						
						return true;
					});

					completed = completedProzessorRun;
				}

				// The page is returned in ascending Number order, whatever order Walk delivered it
				// in.
				targetList.Sort(delegate(AuditEvent left, AuditEvent right) { return left.Number.CompareTo(right.Number); });

				return targetList.ToArray();
			}
			finally
			{
				Terminal.EndServiceBatch(true);
			}
		}

		/// <summary>
		/// Records the event as successful and writes through the caller's borrowed database.
		/// </summary>
		private void LogEvent(ISessionInfo session, AuditEventType auditEvent, BorrowedDatabase dbase, params object[] arguments)
		{
			LogEvent(session, auditEvent, true, dbase, arguments);
		}

		/// <summary>
		/// Records the event as successful and lets the main overload borrow a database.
		/// </summary>
		private void LogEvent(ISessionInfo session, AuditEventType auditEvent, params object[] arguments)
		{
			LogEvent(session, auditEvent, true, null, arguments);
		}

		/// <summary>
		/// arguments must alternate a string name and a value. An odd count fails on index + 1, and
		/// a non-string name fails the cast. The UTC timestamp is taken before any work. The UI
		/// culture is restored in finally, even if Create throws.
		/// </summary>
		private void LogEvent(ISessionInfo session, AuditEventType auditEvent, bool success, BorrowedDatabase dbase, params object[] arguments)
		{
			DateTime eventTimeStamp = DateTime.UtcNow;

			// Log Events with neutral language
			CultureInfo currentThreadCulture = Thread.CurrentThread.CurrentUICulture;
			Thread.CurrentThread.CurrentUICulture = MSEnv.ProcessUICulture;
			try
			{
				List<string> paramName = new List<string>();
				List<string> paramValue = new List<string>();

				if(arguments != null)
				{
					for(int index = 0; index < arguments.Length; index += 2)
					{
						paramName.Add((string)arguments[index]);

						object value = arguments[index + 1];
						if(value != null)
						{
							// The null-coalesce covers a ToString override that returns null, so
							// every value stored is a string.
							paramValue.Add(value.ToString() ?? string.Empty);
						}
						else
						{
							paramValue.Add(string.Empty);
						}
					}
				}

				// These three caller entries are always appended after the caller's pairs, so each
				// record names where the action came from.
				paramName.Add(Translatables.TriggeredByIPAddress);
				paramValue.Add(session.RemoteInfo.IPAddress);

				paramName.Add(Translatables.TriggeredByMachine);
				paramValue.Add(session.Session.MachineName);

				paramName.Add(Translatables.TriggeredByUserAgent);
				paramValue.Add(session.Session.UserAgent);

				// Reuses the caller's database when one is given, so the write can share it.
				// Otherwise a database is borrowed and disposed just for this write.
				if(dbase != null)
				{
					dbase.Instance.Create(eventTimeStamp, auditEvent, session.Session.UserName, success, paramName.ToArray(), paramValue.ToArray());
				}
				else
				{
					using(dbase = BorrowDatabase(Translatables.AuditAction))
					{
						dbase.Instance.Create(eventTimeStamp, auditEvent, session.Session.UserName, success, paramName.ToArray(), paramValue.ToArray());
					}
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = currentThreadCulture;
			}
		}

		/// <summary>
		/// Admin-only pass-through to the database's directory groups.
		/// </summary>
		DirectoryGroupInfo[] IRalviRioService<ISessionInfo>.GetDirectoryGroups(ISessionInfo session)
		{
			session.EnsureIsAdmin();

			using(BorrowedDatabase dbase = BorrowDatabase(Translatables.UserAction))
			{
				return dbase.Instance.GetDirectoryGroups();
			}
		}

		/// <summary>
		/// Returns every directory user with state Unchanged, Added or Updated, followed by any
		/// Deleted archive users. With previewOnly set, the states are the same but nothing is
		/// written, no audit entries are made and the lock is not taken.
		/// </summary>
		SynchronizeDirectoryUser[] IRalviRioService<ISessionInfo>.SynchronizeDirectoryUsers(ISessionInfo session, bool previewOnly)
		{
			session.EnsureIsAdmin();

			SynchronizeDirectoryUser[] du;

			using(BorrowedDatabase dbase = BorrowDatabase(Translatables.UserAction))
			{
				du = dbase.Instance.GetDirectoryUsers();

				if(!previewOnly)
				{
					// Entered outside the try, so the finally must exit only under the same
					// previewOnly condition; previewOnly is never reassigned in between.
					Monitor.Enter(m_UsersUpdateLockObject);
				}

				try
				{
					UserInfoList users = dbase.Instance.GetUsers(false, true);
					IPropertySet properties = dbase.Instance.Properties;
					// Both defaults fall back to 1 when the property is not set.
					UserRights defaultRights = (UserRights)properties.GetInt32(Translatables.DirectorySyncDefaultUserRights).GetValueOrDefault(1);
					FolderAccess defaultFolderAccess = (FolderAccess)properties.GetInt32(Translatables.DirectorySyncDefaultFolderAccess).GetValueOrDefault(1);
					// Every folder in this list is granted to each newly created user.
					FolderAccessList additionalFolderAccess = FolderAccessList.Parse(properties.GetString(Translatables.DirectorySyncAdditionalFolderAccess));
					List<SynchronizeDirectoryUser> deletedUsers = new List<SynchronizeDirectoryUser>();

					// Deletion happens only when this property is explicitly true; a missing value
					// counts as false.
					if(properties.GetBoolean(Translatables.DirectorySyncDeleteUsers).GetValueOrDefault(false))
					{
						foreach(UserInfo user in users)
						{
							// The calling admin's own account is never deleted.
							if(user.UserName == session.Session.UserName)
							{
								continue;
							}

							if(m_ServiceEnvironment.ProductType == ProductType.ServiceProviderEdition && user.UserName.StartsWith(Translatables.ServiceProviderPrefix, StringComparison.Ordinal))
							{
								continue;
							}

							// Only DirectoryServices accounts that no longer appear in the
							// directory are removed. The FindIndex scan runs once per archive
							// user.
							if(user.Auth != UserAuth.DirectoryServices || Array.FindIndex(du, delegate(SynchronizeDirectoryUser d) { return d.UserName == user.UserName; }) != -1)
							{
								continue;
							}

							if(!previewOnly)
							{
								dbase.Instance.DeleteUser(user.UserName);

								if(DoesEventAllowAction(session, AuditEventType.UserDelete))
								{
									LogEvent(session, AuditEventType.UserDelete, Translatables.AuditReason, Translatables.AuditReasonDirectorySynchronization, Translatables.UserName, user.UserName);
								}
							}

							// The Deleted entry is built in preview mode too, so a preview lists
							// exactly what a real sync would delete.
							SynchronizeDirectoryUser deletedUser = new SynchronizeDirectoryUser();
							deletedUser.UserName = user.UserName;
							deletedUser.DistinguishedName = user.DistinguishedName;
							deletedUser.FullName = user.FullName;

							string[] smtpAddresses;
							if(user.Mappings.TryGetValue(Translatables.MappingSmtp, out smtpAddresses))
							{
								deletedUser.SmtpAddresses = smtpAddresses;
							}

							deletedUser.State = SynchronizeDirectoryUserState.Deleted;
							deletedUsers.Add(deletedUser);
						}
					}

					foreach(SynchronizeDirectoryUser directoryUser in du)
					{
						// Every directory user starts as Unchanged and keeps that state if the
						// next check skips it.
						directoryUser.State = SynchronizeDirectoryUserState.Unchanged;

						UserInfo user = users.GetUser(directoryUser.UserName);
						string[] currentSmtpAddresses = null;

						if(user != null)
						{
							user.Mappings.TryGetValue(Translatables.MappingSmtp, out currentSmtpAddresses);
						}

						currentSmtpAddresses = currentSmtpAddresses ?? new string[0];

						// A user counts as unchanged only when the distinguished name, full name
						// and SMTP addresses all match, with the addresses compared in order.
						if(user != null && user.DistinguishedName == directoryUser.DistinguishedName && user.FullName == directoryUser.FullName && IsEqual(currentSmtpAddresses, directoryUser.SmtpAddresses))
						{
							continue;
						}

						if(user == null)
						{
							if(!previewOnly)
							{
								// New accounts get an initial password from
								// UserPasswords.CreateInitial, no admin flag, the default rights
								// and DirectoryServices authentication.
								dbase.Instance.CreateUser(directoryUser.UserName, UserPasswords.CreateInitial(directoryUser.UserName), directoryUser.DistinguishedName, directoryUser.FullName, false, defaultRights, UserAuth.DirectoryServices, LicenseInfo);

								if(DoesEventAllowAction(session, AuditEventType.UserAdd))
								{
									LogEvent(session, AuditEventType.UserAdd, Translatables.AuditReason, Translatables.AuditReasonDirectorySynchronization, Translatables.UserName, directoryUser.UserName, Translatables.UserFullName, directoryUser.FullName, Translatables.UserDistinguishedName, directoryUser.DistinguishedName, Translatables.UserIsAdmin, false, Translatables.UserRights, defaultRights, Translatables.UserAuthentication, UserAuth.DirectoryServices);
								}

								// Folder access is reset first, then the additional folders are
								// granted, and the user's own archive folder with the default
								// access is set last.
								dbase.Instance.ResetFolderAccess(directoryUser.UserName);

								foreach(KeyValuePair<string, FolderAccess> folderAccess in additionalFolderAccess)
								{
									dbase.Instance.SetFolderAccess(directoryUser.UserName, folderAccess.Key, folderAccess.Value);

									if(DoesEventAllowAction(session, AuditEventType.UserSetFolderAccess))
									{
										LogEvent(session, AuditEventType.UserSetFolderAccess, Translatables.AuditReason, Translatables.AuditReasonDirectorySynchronization, Translatables.UserName, directoryUser.UserName, Translatables.Folder, folderAccess.Key, Translatables.FolderAccessLevel, folderAccess.Value);
									}
								}

								dbase.Instance.SetFolderAccess(directoryUser.UserName, ArchiveFolders.GetUserArchiveFolder(directoryUser.UserName), defaultFolderAccess);

								if(DoesEventAllowAction(session, AuditEventType.UserSetFolderAccess))
								{
									LogEvent(session, AuditEventType.UserSetFolderAccess, Translatables.AuditReason, Translatables.AuditReasonDirectorySynchronization, Translatables.UserName, directoryUser.UserName, Translatables.Folder, ArchiveFolders.GetUserArchiveFolder(directoryUser.UserName), Translatables.FolderAccessLevel, defaultFolderAccess);
								}

								// An SMTP mapping is written only when the directory supplies at
								// least one address.
								if(directoryUser.SmtpAddresses != null && directoryUser.SmtpAddresses.Length != 0)
								{
									dbase.Instance.SetMappings(directoryUser.UserName, Translatables.MappingSmtp, directoryUser.SmtpAddresses);

									if(DoesEventAllowAction(session, AuditEventType.UserSetMappings))
									{
										LogEvent(session, AuditEventType.UserSetMappings, Translatables.AuditReason, Translatables.AuditReasonDirectorySynchronization, Translatables.UserName, directoryUser.UserName, Translatables.MappingKey, Translatables.MappingSmtp, Translatables.MappingValues, StringUtility.Join(directoryUser.SmtpAddresses ?? new string[0], ',', true));
									}
								}
							}

							directoryUser.State = SynchronizeDirectoryUserState.Added;
						}
						else
						{
							if(!previewOnly)
							{
								// Only the distinguished name and full name come from the
								// directory. IsAdmin, Rights and Auth keep their archive values.
								// UpdateUser also runs when only the SMTP addresses differ.
								dbase.Instance.UpdateUser(directoryUser.UserName, directoryUser.DistinguishedName, directoryUser.FullName, user.IsAdmin, user.Rights, user.Auth);

								if(DoesEventAllowAction(session, AuditEventType.UserUpdate))
								{
									LogEvent(session, AuditEventType.UserUpdate, Translatables.AuditReason, Translatables.AuditReasonDirectorySynchronization, Translatables.UserName, directoryUser.UserName, Translatables.UserFullName, directoryUser.FullName, Translatables.UserDistinguishedName, directoryUser.DistinguishedName, Translatables.UserIsAdmin, user.IsAdmin, Translatables.UserRights, user.Rights, Translatables.UserAuthentication, user.Auth);
								}

								if(!IsEqual(currentSmtpAddresses, directoryUser.SmtpAddresses))
								{
									// Mappings are rewritten only on a difference. A null
									// directory list is written as an empty array, which replaces
									// the stored addresses.
									dbase.Instance.SetMappings(directoryUser.UserName, Translatables.MappingSmtp, directoryUser.SmtpAddresses ?? new string[0]);

									if(DoesEventAllowAction(session, AuditEventType.UserSetMappings))
									{
										LogEvent(session, AuditEventType.UserSetMappings, Translatables.AuditReason, Translatables.AuditReasonDirectorySynchronization, Translatables.UserName, directoryUser.UserName, Translatables.MappingKey, Translatables.MappingSmtp, Translatables.MappingValues, StringUtility.Join(directoryUser.SmtpAddresses ?? new string[0], ',', true));
									}
								}
							}

							directoryUser.State = SynchronizeDirectoryUserState.Updated;
						}
					}

					// Deleted users are appended after the directory users, so the array's first
					// entries stay in directory order.
					if(deletedUsers.Count != 0)
					{
						List<SynchronizeDirectoryUser> allUsers = new List<SynchronizeDirectoryUser>();
						allUsers.AddRange(du);
						allUsers.AddRange(deletedUsers);
						du = allUsers.ToArray();
					}
				}
				finally
				{
					if(!previewOnly)
					{
						Monitor.Exit(m_UsersUpdateLockObject);
					}
				}
			}

			return du;
		}

		/// <summary>
		/// Lets an admin test another user's credentials. It passes null for the second argument
		/// and the admin's own remote IP address.
		/// </summary>
		bool IRalviRioService<ISessionInfo>.LogonUser(ISessionInfo session, string userName, string password)
		{
			session.EnsureIsAdmin();

			using (var dbase = BorrowDatabase(Translatables.UserAction))
			{
				return dbase.Instance.LogonUser(userName, null, password, session.RemoteInfo.IPAddress);
			}
		}

		/// <summary>
		/// Returns Internal when OpenID Connect is not configured, and None with the error message
		/// when the discovery document cannot be fetched. Otherwise it creates an authentication
		/// session and returns its ID with a sign-in URL. Home products are rejected before the
		/// admin check.
		/// </summary>
		AuthenticationTest IRalviRioService<ISessionInfo>.TestOpenIDConnectAuthentication(ISessionInfo session, string issuer)
		{
			if (ProductEnvironment.ProductType == ProductType.Home)
			{
				throw new InvalidOperationException($"This operation is not supported in {RalviRio.Common.Properties.AssemblyInfo.Product.XlatHome} products.");
			}

			session.EnsureIsAdmin();

			issuer.EnsureArgument(nameof(issuer));

			using(var dbase = BorrowDatabase(Translatables.UserAction))
			{
				// Lowercased only after EnsureArgument, so validation sees the value as the caller
				// sent it.
				issuer = issuer.ToLowerInvariant();

				if(TryGetOpenIdConnectInformation(dbase, out var authority, out var clientId, out var signinUrl))
				{
					if(!TryGetOpenIDConnectDiscoveryDocument(authority, out var discoveryDocumentResponse, out var discoveryDocumentError))
					{
						return new AuthenticationTest()
						{
							AuthenticationType = AuthenticationSessionType.None,
							ErrorMessage = discoveryDocumentError
						};
					}

					var authenticationSession = m_AuthenticationSessionContainer.CreateOpenIDConnect(session.RemoteInfo, issuer, session.Session.ClientCulture, session.Session.ClientUICulture, session.Session.UserAgent, session.Session.MachineName, discoveryDocumentResponse, clientId, null, true);
					var signInState = new OAuthSignInState()
					{
						SessionId = authenticationSession.SessionId,
						ClientUICulture = authenticationSession.ClientUICulture,
						Context = AuthenticationSessionContext.AuthenticationTest
					};

					// The state is appended with '&' as a further query parameter. It carries the
					// new session ID, the client UI culture and the AuthenticationTest context.
					signinUrl = signinUrl + "&state=" + signInState.ToQueryString();
					
					return new AuthenticationTest()
					{
						AuthenticationType = AuthenticationSessionType.OpenIDConnect,
						AuthenticationSessionID = authenticationSession.SessionId,
						SigninUrl = signinUrl
					};
				}
				else
				{
					return new AuthenticationTest()
					{
						AuthenticationType = AuthenticationSessionType.Internal
					};
				}
			}
		}

		/// <summary>
		/// Treats null as empty and compares element by element with ordinal, case-sensitive string
		/// equality. Order matters: {"a","b"} against {"b","a"} returns false, so reordered SMTP
		/// addresses count as a change and trigger a rewrite.
		/// </summary>
		private static bool IsEqual(string[] left, string[] right)
		{
			if(left == null)
			{
				left = new string[0];
			}

			if(right == null)
			{
				right = new string[0];
			}

			if(left.Length != right.Length)
			{
				return false;
			}

			for(int index = 0; index < left.Length; ++index)
			{
				if(left[index] != right[index])
				{
					return false;
				}
			}

			return true;
		}
		
		/// <summary>
		/// Admin-only. Domain, user name and password may each be null, and the product type is
		/// passed through with them.
		/// </summary>
		GenericFolder IRalviRioService<ISessionInfo>.GetActiveDirectoryContext(ISessionInfo session, string userDomain, bool useSsl, string userName, string password)
		{
            session.EnsureIsAdmin();

            userDomain.EnsureArgumentOrNull(nameof(userDomain));
            userName.EnsureArgumentOrNull(nameof(userName));
            password.EnsureArgumentOrNull(nameof(password));
            return ActiveDirectorySupport.GetActiveDirectoryContext(m_ServiceEnvironment.ProductType, userDomain, useSsl, userName, password);
        }

		/// <summary>
		/// Admin-only. Server, root DN and user name are required, while the password may be empty.
		/// </summary>
		GenericFolder IRalviRioService<ISessionInfo>.GetLdapContext(ISessionInfo session, string ldapServer, string rootDn, bool useSsl, string username, string password)
		{
            session.EnsureIsAdmin();

            ldapServer.EnsureArgument(nameof(ldapServer));
            rootDn.EnsureArgument(nameof(rootDn));
            username.EnsureArgument(nameof(username));
            password.EnsureArgumentAllowEmpty(nameof(password));
            return LdapGenericSupport.GetLdapContext(ldapServer, rootDn, useSsl, username, password);
		}
	}
}
