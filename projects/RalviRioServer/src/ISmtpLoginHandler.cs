/*
 * Lets a caller ask whether SMTP needs authentication and then log a Rebex Smtp client in.
 */
using Rebex.Net;

internal interface ISmtpLoginHandler
{
	bool AuthenticationRequired();

	void Login(Smtp smtp);
}
