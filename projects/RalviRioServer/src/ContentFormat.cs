/// <summary>
/// Content formats: PlainText, Html or SanitizedHtml, numbered 0 to 2.
/// </summary>
internal enum ContentFormat
{
	PlainText = 0,
	Html = 1,
	SanitizedHtml = 2,
}
