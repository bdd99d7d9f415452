/*
 * The state of a search running in the background (MessageSearchAsyncRun, MessageSearchAsyncGetStatus):
 * its ID, whether it runs, has finished or failed, how far it got, the messages found so far, and on
 * failure the error (with the API error code of the cause, if any).
 */
using RalviRio.Common.Interfaces;

namespace RalviRio.Common.Search
{
    public sealed class AsyncSearchStatus
    {
        public string SearchID { get; set; }

        public AsyncSearchStatusEnum Status { get; set; }

        public int Progress { get; set; }

        public int FoundMessageCount { get; set; }

        public AsyncSearchErrorCode ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public ApiErrorCode? InnerErrorCode { get; set; }
    }
}
