namespace RalviRio.RestApi.Models
{
	/// <summary>
	/// A message body as HTML.
	/// </summary>
	internal interface IMessageHtmlBody
	{
		string HtmlBody { get; set; }
	}
}
