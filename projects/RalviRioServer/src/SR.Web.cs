/// <summary>
/// Web access's login and settings page texts (LoginHandler, SettingsPageHandler): RalviRio.Web.SR keeps them.
/// </summary>
internal static partial class SR
{
	/// <summary>
	/// Each property is an expression-bodied getter, so the forwarding class is asked for the text
	/// on every read and nothing is stored here.
	/// </summary>
	public static string LoginAbout => RalviRio.Web.SR.LoginAbout;

	public static string LoginFailed => RalviRio.Web.SR.LoginFailed;

	public static string LoginFailedInitCred => RalviRio.Web.SR.LoginFailedInitCred;

	public static string LoginIncomplete => RalviRio.Web.SR.LoginIncomplete;

	public static string LoginLogin => RalviRio.Web.SR.LoginLogin;

	public static string LoginPassword => RalviRio.Web.SR.LoginPassword;

	public static string LoginUserName => RalviRio.Web.SR.LoginUserName;

	public static string LoginWindowsAuthentication => RalviRio.Web.SR.LoginWindowsAuthentication;

	/// <summary>
	/// The SettingsUi texts forward one-to-one like the login texts, with the same member name on
	/// both sides.
	/// </summary>
	public static string SettingsUiAutoDetect => RalviRio.Web.SR.SettingsUiAutoDetect;

	public static string SettingsUiDateAndTime => RalviRio.Web.SR.SettingsUiDateAndTime;

	public static string SettingsUiDateTimeOrNumberFormat => RalviRio.Web.SR.SettingsUiDateTimeOrNumberFormat;

	public static string SettingsUiDisplayLanguage => RalviRio.Web.SR.SettingsUiDisplayLanguage;

	/// <summary>
	/// This is the one method in the group: its single argument is passed on unchanged, and the
	/// forwarded method builds the heading text from it.
	/// </summary>
	public static string SettingsUiH1(object arg0) => RalviRio.Web.SR.SettingsUiH1(arg0);

	public static string SettingsUiRegionAndLanguage => RalviRio.Web.SR.SettingsUiRegionAndLanguage;

	public static string SettingsUiServerLocalTimeZone => RalviRio.Web.SR.SettingsUiServerLocalTimeZone;

	public static string SettingsUiSettingsChanged => RalviRio.Web.SR.SettingsUiSettingsChanged;

	public static string SettingsUiTimeZone => RalviRio.Web.SR.SettingsUiTimeZone;

	/// <summary>
	/// The four WebClientHint texts make one group and are plain pass-throughs like the rest.
	/// </summary>
	public static string WebClientHintBtnLegacy => RalviRio.Web.SR.WebClientHintBtnLegacy;

	public static string WebClientHintBtnModern => RalviRio.Web.SR.WebClientHintBtnModern;

	public static string WebClientHintHeader => RalviRio.Web.SR.WebClientHintHeader;

	public static string WebClientHintNote => RalviRio.Web.SR.WebClientHintNote;

	// WebDavUnauthorizedException (the mailbox texts are RalviRio.Connectors.Mailboxes.SR's)
	public static string WebDavAuthUnauthorized => RalviRio.Connectors.Mailboxes.SR.WebDavAuthUnauthorized;

	/// <summary>
	/// This reads from the mailbox connector's resource class, like WebDavAuthUnauthorized above
	/// it, not from the web one.
	/// </summary>
	public static string WebDavAuthUnauthorizedFBA => RalviRio.Connectors.Mailboxes.SR.WebDavAuthUnauthorizedFBA;
}
