/*
 * One user of the archive (UserGetInfo, UserList): name, full name and directory name, how the user
 * signs in, administrator or not, rights and sign-in privileges, multi-factor state, and, when
 * asked for, the folder permissions and the address mappings (kind, e.g. "SMTP" or "POP3", to its
 * addresses).
 */
using System;
using System.Collections.Generic;

namespace RalviRio.Common.Types
{
	internal sealed class UserInfo
	{
		public string UserName { get; set; }

		public string FullName { get; set; }

		public string DistinguishedName { get; set; }

		public AuthenticationType Auth { get; set; }

		public bool IsAdmin { get; set; }

		public UserRights Rights { get; set; }

		public LoginPrivileges LoginPrivileges { get; set; }

		public MFAStatus MFAStatus { get; set; }

		public FolderAccessList FolderAccessList { get; set; }

		public Dictionary<string, string[]> Mappings { get; set; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Whether the user is the cloud instance's own administrator account.
		/// </summary>
		public bool IsCloudArchiveAdmin
		{
			get { return GetIsCloudArchiveAdmin(IsAdmin, UserName, ProductInfo.ProductType); }
		}

		/// <summary>
		/// An administrator is the cloud archive administrator when the edition reserves the name for its own accounts.
		/// </summary>
		public static bool GetIsCloudArchiveAdmin(bool isAdmin, string userName, ProductType productType)
		{
			return isAdmin && PasswordHasher.IsCloudSpecialUser(productType, userName);
		}

		/// <summary>
		/// The service provider edition's system administrator is the administrator "$sysadmin" (the archive service's
		/// own session user).
		/// </summary>
		public static bool GetIsCloudSysAdmin(bool isAdmin, string userName, ProductType productType)
		{
			return isAdmin && productType == ProductType.ServiceProviderEdition && userName == "$sysadmin";
		}
	}

	internal sealed class UserList : List<UserInfo>
	{
		/// <summary>
		/// The user of that name (ignoring case), or null.
		/// </summary>
		public UserInfo FindByUserName(string userName)
		{
			return Find(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
		}
	}
}
