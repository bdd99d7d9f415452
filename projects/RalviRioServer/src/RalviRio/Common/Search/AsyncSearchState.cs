using System;
using RalviRio.Common.Interfaces;

namespace RalviRio.Common.Search
{
	/// <summary>
	///   What the server keeps of a search running in the background (SearchController, SearchManager): whose it is,
	///   whether it runs, has finished or failed, how far it got, how many messages it found, the error, and when it
	///   finished. SearchController updates a clone and swaps it in; StatusConverter gives the API's AsyncSearchStatus.
	/// </summary>
	internal sealed class AsyncSearchState
	{
		public string UserName { get; set; }

		public AsyncSearchStatusEnum SearchStatus { get; set; }

		public int Progress { get; set; }

		public int FoundMessageCount { get; set; }

		public AsyncSearchErrorCode ErrorCode { get; set; }

		public string ErrorMessage { get; set; }

		public ApiErrorCode? InnerErrorCode { get; set; }

		public DateTime? FinishedTime { get; set; }

		public AsyncSearchState Clone()
		{
			return (AsyncSearchState)MemberwiseClone();
		}
	}

	internal static class StatusConverter
	{
		public static AsyncSearchStatus FromStatusResult(string searchID, AsyncSearchState state)
		{
			return new AsyncSearchStatus
			{
				SearchID = searchID,
				Status = state.SearchStatus,
				Progress = state.Progress,
				FoundMessageCount = state.FoundMessageCount,
				ErrorCode = state.ErrorCode,
				ErrorMessage = state.ErrorMessage,
				InnerErrorCode = state.InnerErrorCode,
			};
		}
	}
}
