/// <summary>
/// The server's messages for mail sending, the management API and the REST API. Each text
/// is its key made readable.
/// </summary>
internal static partial class SR
{
	public static string RalviRio_MsgSendIncomplete => "The SMTP settings are incomplete.";

	public static string RalviRio_MsgSendMissingToAddress => "No recipient address given.";

	public static string RalviRio_MsgSendToNotAValidAddress(object address) => string.Format("Not a valid email address: {0}", address);

	public static string RalviRio_ErrorWhileSendingAlert(object error) => string.Format("Error while sending the message: {0}", error);

	public static string SmtpSettingsToolTestSubject => "SMTP settings test.";

	public static string SmtpSettingsToolTestBodyText => "This is a test message sent to check the SMTP settings.";

	public static string ValidationFieldRequired(object field) => string.Format("The field '{0}' is required.", field);

	public static string ValidationRange(object field) => string.Format("The value of '{0}' is out of range.", field);

	public static string InvalidUserAgent => "Invalid user agent.";

	// the Outlook add-in's footer (OutlookAddinHandler); RalviRio.Web.SR keeps the text
	public static string OlkAddinConnectedToZaldeLio => RalviRio.Web.SR.OlkAddinConnectedToZaldeLio;
}
