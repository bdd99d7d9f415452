using System;

namespace RalviRio.Common.Interfaces
{
	/// <summary>
	/// The user signs in through OpenID Connect only: a login with user name and password (IMAP, the store) is refused.
	/// </summary>
	[Serializable]
	public class ServerLoginOpenIDConnectRequiredException : Exception
	{
		public ServerLoginOpenIDConnectRequiredException()
			: base("The user must sign in with OpenID Connect.")
		{
		}
	}
}
