/*
 * Username-and-password SMTP login: authentication is reported as needed only when both values are
 * set, and Login passes them to the Rebex Smtp two-argument Login.
 */
using Rebex.Net;

internal sealed class PasswordSmtpAuthenticator : ISmtpLoginHandler
{
	public PasswordSmtpAuthenticator(string userName, string password)
	{
		UserName = userName;
		Password = password;
	}

	public bool AuthenticationRequired()
	{
		// If either value is null, this returns false, so the caller can skip login.
		return UserName != null && Password != null;
	}

	public void Login(Smtp smtp)
	{
		Logger.Info("Authenticating user " + UserName);
		smtp.Login(UserName, Password);
	}

	private string UserName
	{
		get
		{
			return _userName;
		}
		set
		{
			_userName = value;
		}
	}

	private string Password
	{
		get
		{
			return _password;
		}
		set
		{
			_password = value;
		}
	}

	private string _userName;
	private string _password;
}
