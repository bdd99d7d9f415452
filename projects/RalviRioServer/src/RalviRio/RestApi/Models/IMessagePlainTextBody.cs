namespace RalviRio.RestApi.Models
{
	/// <summary>
	/// A message body as plain text.
	/// </summary>
	internal interface IMessagePlainTextBody
	{
		string PlainTextBody { get; set; }
	}
}
