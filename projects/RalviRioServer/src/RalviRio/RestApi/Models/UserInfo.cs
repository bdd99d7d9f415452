/*
 * A User with an added flag for whether deleting a message requires a reason.
 */
namespace RalviRio.RestApi.Models
{
	internal sealed class UserInfo : User
	{
		public bool MessageDeleteRequiresReason
		{
			get;
			set;
		}
	}
}
