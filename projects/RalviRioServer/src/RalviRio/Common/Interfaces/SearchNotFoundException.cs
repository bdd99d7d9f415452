namespace RalviRio.Common.Interfaces
{
	/// <summary>
	/// The background search asked for is not (or no longer) known to the server (SearchManager: status, cancel).
	/// </summary>
	internal class SearchNotFoundException : ServerException
	{
		public SearchNotFoundException(string message)
			: base(message, ApiErrorCode.ResourceNotFound)
		{
		}
	}
}
