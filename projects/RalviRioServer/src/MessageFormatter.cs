/// <summary>
/// Renders a notification mail to the administrators (UpdateReport) as the plain text and HTML bodies
/// MessageSendToAdmins sends.
/// </summary>
internal static class MessageFormatter
{
	public static string ToPlainText(UpdateReport template)
	{
		return template.PlainText;
	}

	public static string ToHtml(UpdateReport template)
	{
		return template.Html;
	}
}
