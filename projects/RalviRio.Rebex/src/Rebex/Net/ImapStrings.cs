/*
 * Declares an empty sealed class whose private constructor prevents creating instances.
 */
namespace Rebex.Net
{
	sealed class ImapStrings
	{
		private ImapStrings()
		{
		}
	}
}
