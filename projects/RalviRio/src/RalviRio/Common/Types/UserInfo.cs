using System;
using System.Collections.Generic;
using System.Linq;

namespace RalviRio.Common.Types {

	/// <summary>
	/// A user of the archive as the server describes it: name, rights, sign-in, folder access and mappings
	/// (e.g. "SMTP" to the user's e-mail addresses).
	/// </summary>
	public class UserInfo {

		public string UserName { get; set; }

		public string FullName { get; set; }

		public string DistinguishedName { get; set; }

		public bool IsAdmin { get; set; }

		public bool IsCloudArchiveAdmin { get; set; }

		public UserRights Rights { get; set; }

		public global::LoginPrivilege LoginPrivileges { get; set; }

		public global::AuthenticationMode Auth { get; set; }

		public global::ActivationState MFAStatus { get; set; }

		public FolderAccessList FolderAccessList { get; set; }

		public Dictionary<string, string[]> Mappings { get; set; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Whether the user is an administrator or has all of the rights.
		/// </summary>
		public bool IsAdminOrHasRights(UserRights rights) {
			return IsAdmin || (Rights & rights) == rights;
		}

		/// <summary>
		/// The first SMTP address mapped to the user, or null.
		/// </summary>
		public string GetPrimaryEmailAddress() {
			return Mappings != null && Mappings.TryGetValue("SMTP", out string[] addresses) ? addresses?.FirstOrDefault() : null;
		}

		/// <summary>
		/// The first SMTP address mapped to the user; if there is none, null or (throwIfNone) an exception.
		/// </summary>
		public string GetPrimaryEmailAddress(bool throwIfNone) {
			string address = GetPrimaryEmailAddress();
			if (address == null && throwIfNone) {
				throw new InvalidOperationException("No e-mail address is mapped to user " + UserName + ".");
			}
			return address;
		}
	}
}
