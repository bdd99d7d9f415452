/*
 * Holds only a message's HTML body, implementing IMessageHtmlBody.
 */
namespace RalviRio.RestApi.Models
{
	internal sealed class MessageHtmlBody : IMessageHtmlBody
	{
		public string HtmlBody
		{
			get;
			set;
		}
	}
}
