/*
 * Request body holding the reason given for deleting a message.
 */
namespace RalviRio.RestApi.Models
{
	internal sealed class MessageDelete
	{
		public string Reason
		{
			get;
			set;
		}
	}
}
