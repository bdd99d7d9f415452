namespace RalviRio.Common.Types {

	/// <summary>
	/// A user of the archive as the server describes it: name, rights, sign-in.
	/// </summary>
	public class UserInfo {
	}
}
