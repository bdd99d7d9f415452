/*
 * Asynchronous search error codes: None, Unspecified and AccessDenied, numbered 0 to 2.
 */
namespace RalviRio.Common.Search
{
	internal enum AsyncSearchErrorCode
	{
		None = 0,
		Unspecified = 1,
		AccessDenied = 2,
	}
}
