namespace RalviRio.RestApi.Models
{
	/// <summary>
	/// Represents the status of an asynchronous search operation
	/// </summary>
	internal sealed class AsyncSearchStatus
	{
		/// <summary>
		/// ID of the search operation
		/// </summary>
		public string SearchId
		{
			get;
			set;
		}

		/// <summary>
		/// Current status of the search operation (“Queued”/“Running”/“Completed”/“Failed”/“Canceled”/“Ready”)
		/// </summary>
		public AsyncSearchStatusEnum Status
		{
			get;
			set;
		}

		/// <summary>
		/// Number of messages found so far
		/// </summary>
		public int FoundMessageCount
		{
			get;
			set;
		}

		/// <summary>
		/// Possible error codes for asynchronous search operations
		/// </summary>
		public AsyncSearchErrorCodeEnum ErrorCode
		{
			get;
			set;
		}

		/// <summary>
		/// Error message
		/// </summary>
		public string ErrorMessage
		{
			get;
			set;
		}

		/// <summary>
		/// Error code of the original error
		/// </summary>
		public ApiErrorCodeEnum? InnerErrorCode
		{
			get;
			set;
		}

		/// <summary>
		/// Progress of the search operation in percent
		/// </summary>
		public int Progress
		{
			get;
			set;
		}
	}
}
