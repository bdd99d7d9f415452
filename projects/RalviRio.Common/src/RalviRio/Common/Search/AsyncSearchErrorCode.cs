/*
 * Error codes for an asynchronous search, where None (0) means no error.
 */
namespace RalviRio.Common.Search;

public enum AsyncSearchErrorCode
{
    None = 0,
    Unspecified = 1,
    AccessDenied = 2
}
#nullable restore
