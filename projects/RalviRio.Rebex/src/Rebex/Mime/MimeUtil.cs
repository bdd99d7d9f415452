/*
 * Provides an Assert hook whose body is empty, so calls check nothing.
 */
namespace Rebex.Mime
{
	internal sealed class MimeUtil
	{
		private MimeUtil() {}

        public static void Assert(bool condition, int id)
        {
        }
	}
}
