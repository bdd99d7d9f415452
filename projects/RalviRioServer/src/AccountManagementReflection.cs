/*
 * Wraps the System.DirectoryServices.AccountManagement library purely through reflection, so the
 * program still loads when that assembly can't be found. The static constructor loads the assembly
 * and resolves each type it needs. If any step fails, the assembly reference is cleared and
 * IsAvailable reports false, so callers must check IsAvailable before building a wrapper.
 * PrincipalContextWrapper holds a principal context created from local enums, which are mapped by
 * number onto the library's enums. It uses that context to list users and groups, walk nested
 * group membership, find one user and validate credentials. UserPrincipalWrapper reads user
 * properties and passes their strings through StringNormalizer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RalviRio.Core;

internal static class AccountManagementReflection
{
	/// <summary>
	/// Null after any failure in the static constructor; the Type fields below are only usable when
	/// this is non-null.
	/// </summary>
	static Assembly Assembly;

	const String Namespace = "System.DirectoryServices.AccountManagement";

	static Type TypeContextOptions;
	static Type TypeContextType;
	static Type TypeGroupPrincipal;
	static Type TypeIdentityType;
	static Type TypePrincipal;
	static Type TypePrincipalContext;
	static Type TypePrincipalSearcher;
	static Type TypeUserPrincipal;

	public const string FullTypeName_PrincipalOperationException = "System.DirectoryServices.AccountManagement.PrincipalOperationException";

	#region Static constructor

	static AccountManagementReflection()
	{
		try
		{
			// A failure here, or in any GetType call (throwOnError makes a missing type throw),
			// lands in the catch. The class then stays unavailable instead of its type initializer
			// failing.
			Assembly = Assembly.Load("System.DirectoryServices.AccountManagement, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

			// Set up all types.
			TypeContextOptions = Assembly.GetType(Namespace + ".ContextOptions", throwOnError: true);
			TypeContextType = Assembly.GetType(Namespace + ".ContextType", throwOnError: true);
			TypeGroupPrincipal = Assembly.GetType(Namespace + ".GroupPrincipal", throwOnError: true);
			TypeIdentityType = Assembly.GetType(Namespace + ".IdentityType", throwOnError: true);
			TypePrincipal = Assembly.GetType(Namespace + ".Principal", throwOnError: true);
			TypePrincipalContext = Assembly.GetType(Namespace + ".PrincipalContext", throwOnError: true);
			TypePrincipalSearcher = Assembly.GetType(Namespace + ".PrincipalSearcher", throwOnError: true);
			TypeUserPrincipal = Assembly.GetType(Namespace + ".UserPrincipal", throwOnError: true);
		}
		catch
		{
			// Some Type fields may already be set when a later lookup fails; clearing Assembly
			// alone is what marks the whole class unavailable.
			Assembly = null;
		}
	}

	#endregion

	public static Boolean IsAvailable
	{
		get { return Assembly != null; }
	}

	public class PrincipalContextWrapper : IDisposable
	{
		object _pc;

		/// <summary>
		/// The local enums are converted by integer value, so their numbers must match the
		/// library's ContextType and ContextOptions members.
		/// </summary>
		public PrincipalContextWrapper(ContextKind contextType, String name, String container, LdapAuthenticationTypes options, String userName, String password)
		{
			_pc = Activator.CreateInstance(TypePrincipalContext, MSDynamic.GetEnumValue(TypeContextType, (Int32)contextType), name, container, MSDynamic.GetEnumValue(TypeContextOptions, (Int32)options), userName, password);
		}

		/// <summary>
		/// Searches with an empty UserPrincipal as the query filter, so every user in the context
		/// matches, and results that are not UserPrincipal instances are skipped. Each user is
		/// wrapped and disposed as soon as action returns, so action must not keep the wrapper. The
		/// nested finally blocks dispose the result set, the searcher and the filter in reverse
		/// order of creation, even if action throws.
		/// </summary>
		public void GetAllUsers(Action<UserPrincipalWrapper> action)
		{
			object up = Activator.CreateInstance(TypeUserPrincipal, _pc);
			try
			{
				object searcher = Activator.CreateInstance(TypePrincipalSearcher, up);
				try
				{
					object principals = MSDynamic.Invoke(searcher, "FindAll");
					try
					{
						foreach (object p in (IEnumerable)principals)
						{
							if (TypeUserPrincipal.IsInstanceOfType(p))
							{
								using (UserPrincipalWrapper u = new UserPrincipalWrapper(p))
								{
									action(u);
								}
							}
						}
					}
					finally
					{
						((IDisposable)principals).Dispose();
					}
				}
				finally
				{
					((IDisposable)searcher).Dispose();
				}
			}
			finally
			{
				((IDisposable)up).Dispose();
			}
		}

		/// <summary>
		/// Same query-by-example pattern as GetAllUsers, but with a GroupPrincipal filter. Name and
		/// description are copied out before disposal, so the returned array holds no library
		/// objects. The final order comes from DirectoryGroup's own comparison.
		/// </summary>
		public DirectoryGroup[] GetAllGroups()
		{
			List<DirectoryGroup> result = new List<DirectoryGroup>();

			object group = Activator.CreateInstance(TypeGroupPrincipal, _pc);
			try
			{
				object searcher = Activator.CreateInstance(TypePrincipalSearcher, group);
				try
				{
					object principals = MSDynamic.Invoke(searcher, "FindAll");
					try
					{
						foreach (object p in (IEnumerable)principals)
						{
							if (TypeGroupPrincipal.IsInstanceOfType(p))
							{
								String name = (String)MSDynamic.Get(p, "Name");
								String description = StringNormalizer.Normalize((String)MSDynamic.Get(p, "Description"));
								result.Add(new DirectoryGroup(name, description, null));
							}
						}
					}
					finally
					{
						((IDisposable)principals).Dispose();
					}
				}
				finally
				{
					((IDisposable)searcher).Dispose();
				}
			}
			finally
			{
				((IDisposable)group).Dispose();
			}

			result.Sort();
			return result.ToArray();
		}

		/// <summary>
		/// Lists all users from given groups, including nested users.
		/// </summary>
		/// <param name="identityType">
		/// Defines what you assume <paramref name="identityValue"/> is.
		/// </param>
		/// <param name="identityValue">
		/// The group to start with.
		/// </param>
		/// <param name="result">
		/// The result list to be filled with user information.
		/// </param>
		/// <returns>
		/// <c>
		/// true
		/// </c>
		/// if the supplied group was found, <c>false</c> otherwise.
		/// </returns>
		public Boolean GetUsersInGroupRecursive(IdentityKind identityType, String identityValue, HashSet<String> result)
		{
			// FindByIdentity yields null when no group matches, which becomes false. A fresh
			// visited set is made per call, but result is shared, so repeated calls add users into
			// the same set.
			object groupPrincipal = MSDynamic.InvokeStatic(TypeGroupPrincipal, "FindByIdentity", _pc, MSDynamic.GetEnumValue(TypeIdentityType, (Int32)identityType), identityValue);
			if (groupPrincipal == null)
			{
				return false;
			}
			try
			{
				InternalGetUsersInGroupRecursive(groupPrincipal, result, new HashSet<String>());
				return true;
			}
			finally
			{
				((IDisposable)groupPrincipal).Dispose();
			}
		} // GetUsersInGroupRecursive

		/// <summary>
		/// Depth-first walk: direct members are fetched, user DNs go into result, and nested groups
		/// recurse with the same visitedGroups set. Example: if A contains B and B contains A, A is
		/// marked first, B is marked next, and the second visit to A returns at once. A group with
		/// no DN is never marked, so it is walked again each time it is reached.
		/// </summary>
		static void InternalGetUsersInGroupRecursive(object group, HashSet<String> result, HashSet<String> visitedGroups)
		{
			String groupDn = MSDynamic.Get(group, "DistinguishedName") as String;
			if (groupDn != null)
			{
				if (visitedGroups.Contains(groupDn))
				{	// Avoid infinite recursion for groups with circular references.
					return;
				}
				visitedGroups.Add(groupDn);
			}
			object groupMembers = MSDynamic.Invoke(group, "GetMembers", false);    // "false" = no recursion
			try
			{
				foreach (object principal in (IEnumerable)groupMembers)
				{
					String principalDn = MSDynamic.Get(principal, "DistinguishedName") as String;
					// If a principal has no DN it can't be used anyway, so skip it.
					if (principalDn != null)
					{
						if (TypeUserPrincipal.IsInstanceOfType(principal))
						{       // Only save distinguished names for users, don't care for groups or computers.
							result.Add(principalDn);
						}
						else if (TypeGroupPrincipal.IsInstanceOfType(principal))
						{       // Recursively iterate nested groups.
							InternalGetUsersInGroupRecursive(principal, result, visitedGroups);
						}
					}
				}
			}
			catch
			{
				// Logs the failing group's DN and scope, then rethrows so the caller sees the
				// original exception; groupMembers is still disposed by the finally block.
				Logger.Error(String.Format("Error fetching members for group '{0}'. Scope for group is '{1}'.",
				 groupDn, TypeGroupPrincipal.IsInstanceOfType(group) ? MSDynamic.Get(group, "GroupScope") : "(null)"));
				throw;
			}
			finally
			{
				((IDisposable)groupMembers).Dispose();
			}
		} // InternalGetUsersInGroupRecursive

		public UserPrincipalWrapper FindUserPrincipalByIdentity(IdentityKind identityType, String identityValue)
		{
			// Returns null when no user matches; otherwise the caller owns the returned wrapper
			// and must dispose it.
			object up = MSDynamic.InvokeStatic(TypeUserPrincipal, "FindByIdentity", _pc, MSDynamic.GetEnumValue(TypeIdentityType, (Int32)identityType), identityValue);
			if (up == null)
			{
				return null;
			}

			return new UserPrincipalWrapper(up);
		}

		/// <summary>
		/// Gets the name of the server to which the principal is connected.
		/// </summary>
		/// <returns>
		/// The name of the connected server, or <c>null</c> if unknown.
		/// </returns>
		public String ConnectedServer
		{
			get { return (String)MSDynamic.Get(_pc, "ConnectedServer"); }
		}

		/// <summary>
		/// Validates supplied credentials.
		/// </summary>
		public Boolean ValidateCredentials(String userName, String password, LdapAuthenticationTypes options)
		{
			// The options are converted by integer value in the same way as in the constructor.
			return (Boolean)MSDynamic.Invoke(_pc, "ValidateCredentials", userName, password, MSDynamic.GetEnumValue(TypeContextOptions, (Int32)options));
		}

		public void Dispose()
		{
			((IDisposable)_pc).Dispose();
		}
	}

	public class UserPrincipalWrapper : IDisposable
	{
		object _up;

		/// <summary>
		/// Takes ownership of the library principal, which Dispose releases.
		/// </summary>
		public UserPrincipalWrapper(object up)
		{
			_up = up;
		}

		public void Dispose()
		{
			((IDisposable)_up).Dispose();
		}

		public Object[] ExtensionGet(String attribute)
		{
			// ExtensionGet is not public on UserPrincipal, so it is found with NonPublic binding
			// flags and invoked on the wrapped object; it returns the named attribute's values as
			// an object array.
			return (Object[])TypeUserPrincipal.GetMethod("ExtensionGet", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_up, new Object[] { attribute });
		}

		public String DisplayName
		{
			get { return StringNormalizer.Normalize((String)MSDynamic.Get(_up, "DisplayName")); }
		}

		public String DistinguishedName
		{
			get { return StringNormalizer.Normalize((String)MSDynamic.Get(_up, "DistinguishedName")); }
		}

		public String EmailAddress
		{
			get { return StringNormalizer.Normalize((String)MSDynamic.Get(_up, "EmailAddress")); }
		}

		public Boolean? Enabled
		{
			// Cast to a nullable Boolean, so a null from the library passes through unchanged.
			get { return (Boolean?)MSDynamic.Get(_up, "Enabled"); }
		}

		/// <summary>
		/// Determines if the mailbox should be hidden from the address lists.
		/// </summary>
		public Boolean? ExchHideFromAddressLists
		{
			get
			{
				Object[] values = ExtensionGet("msExchHideFromAddressLists");
				// Only exactly one Boolean value counts; an empty, multi-valued or differently
				// typed attribute gives null.
				if (values != null && values.Length == 1 && values[0] is Boolean)
				{
					return (Boolean)values[0];
				}
				return null; // Attribute is empty
			}
		}

		/// <summary>
		/// The name part of the primary SMTP address.
		/// </summary>
		public String MailNickname
		{
			get
			{
				Object[] values = ExtensionGet("mailNickname");
				// Same single-value rule as ExchHideFromAddressLists, but for a String value.
				if (values != null && values.Length == 1 && values[0] is String)
				{
					return StringNormalizer.Normalize((String)values[0]);
				}
				return null;
			}
		}

		/// <summary>
		/// The addresses stored in the proxyAddresses attribute of the user.
		/// </summary>
		public String[] ProxyAddresses
		{
			get
			{
				// A null from ExtensionGet gives null rather than an empty array; otherwise every
				// value is cast to String and normalized in place.
				Object[] result = ExtensionGet("proxyAddresses");
				if (result == null)
				{
					return null;
				}
				String[] array = new String[result.Length];
				for (Int32 i = 0; i < array.Length; i++)
				{
					array[i] = StringNormalizer.Normalize((String)result[i]);
				}
				return array;
			}
		}

		public String SamAccountName
		{
			get { return StringNormalizer.Normalize((String)MSDynamic.Get(_up, "SamAccountName")); }
		}

		public String StructuralObjectClass
		{
			get { return StringNormalizer.Normalize((String)MSDynamic.Get(_up, "StructuralObjectClass")); }
		}

		public String UserPrincipalNameMaybeEmpty
		{
			get { return StringNormalizer.Normalize((String)MSDynamic.Get(_up, "UserPrincipalName")); }
		}
	} // UserPrincipalWrapper

	/// <summary>
	/// Passed to the library's ContextOptions by integer value, so members combine as flags, e.g.
	/// Negotiate | SecureSocketLayer = 1 + 4 = 5.
	/// </summary>
	[Flags]
	public enum LdapAuthenticationTypes
	{
		Negotiate = 1,
		SimpleBind = 2,
		SecureSocketLayer = 4,
		Signing = 8,
		Sealing = 16,
		ServerBind = 32
	}

	/// <summary>
	/// Passed by integer value to the library's ContextType, so this numbering must match it.
	/// </summary>
	public enum ContextKind
	{
		Machine = 0,
		Domain = 1,
		ApplicationDirectory = 2
	}

	/// <summary>
	/// Passed by integer value to the library's IdentityType, so this numbering must match it.
	/// </summary>
	public enum IdentityKind
	{
		SamAccountName = 0,
		Name = 1,
		UserPrincipalName = 2,
		DistinguishedName = 3,
		Sid = 4,
	}
} // class AccountManagementReflection
