/*
 * Status values for an asynchronous search, starting with Active at 0.
 */
namespace RalviRio.Common.Search;

public enum AsyncSearchStatusEnum
{
    Active,
    Finished,
    Cancelled,
    Failed
}
#nullable restore
