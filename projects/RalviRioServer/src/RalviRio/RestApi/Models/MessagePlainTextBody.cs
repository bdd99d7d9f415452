/*
 * Holds only a message's plain-text body, implementing IMessagePlainTextBody.
 */
namespace RalviRio.RestApi.Models
{
	internal sealed class MessagePlainTextBody : IMessagePlainTextBody
	{
		public string PlainTextBody
		{
			get;
			set;
		}
	}
}
