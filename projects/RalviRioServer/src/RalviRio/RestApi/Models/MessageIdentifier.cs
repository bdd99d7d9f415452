/*
 * Identifies one message by its Gid and Mid pair.
 */
namespace RalviRio.RestApi.Models
{
	internal sealed class MessageIdentifier
	{
		public int Gid
		{
			get;
			set;
		}

		public long Mid
		{
			get;
			set;
		}
	}
}
