using System.Collections.Generic;

namespace RalviRio.RestApi.Models
{
	internal class User
	{
		public string UserName
		{
			get;
			set;
		}

		public string DistinguishedName
		{
			get;
			set;
		}

		public string FullName
		{
			get;
			set;
		}

		public bool IsAdmin
		{
			get;
			set;
		}

		public UserRights Rights
		{
			get;
			set;
		}

		public AuthenticationMode AuthenticationMode
		{
			get;
			set;
		}

		/// <summary>
		/// Explicit access permissions for data archives from Integrated Users&Groups
		/// </summary>
		public Dictionary<string, FolderAccessMode> AccessPermissions
		{
			get;
			set;
		}

		/// <summary>
		/// Array of SMTP email addresses assigned to this RalviRio user
		/// </summary>
		public string[] SmtpAddresses
		{
			get;
			set;
		}

		public string[] Pop3Usernames
		{
			get;
			set;
		}
	}
}
