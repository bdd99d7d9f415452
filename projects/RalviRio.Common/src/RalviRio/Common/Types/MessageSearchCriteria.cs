namespace RalviRio.Common.Types {

	/// <summary>
	/// A search of archived messages as the client sends it to the server.
	/// </summary>
	public class MessageSearchCriteria {
	}
}
