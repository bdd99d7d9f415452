/*
 * Empty base type; parts are told apart by their subclass type.
 */
namespace MimeEntities
{
	public class MimePartBase
	{
		public MimePartBase()
		{
		}
	}
}
