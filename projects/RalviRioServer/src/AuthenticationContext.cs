/*
 * Where an OpenID Connect sign-in was started: the web access, the Outlook app or add-in, or an
 * administrator's authentication test (which always asks the provider to prompt for the log-in).
 */
internal enum AuthenticationContext
{
	Web,
	OutlookApp,
	OutlookAddin,
	AuthenticationTest,
}
