/*
 * Tests whether two enum values share any set bit, comparing them as Int32 values; for example, 5
 * and 4 share bit 4, so the result is true.
 */
namespace FirebirdSql.Common
{
	static class Extensions
	{
		public static bool HasFlag(System.Enum e, System.Enum flag)
		{
			return (System.Convert.ToInt32(e) & System.Convert.ToInt32(flag)) != 0;
		}
	}
}
