using System.Collections.Generic;

namespace RalviRio.Common.Types {

	/// <summary>
	/// The messages a search found, as the client receives them (IRalviRioApi.MessageSearch*).
	/// </summary>
	public class MessageSearchResult : List<SearchResultItem> {
	}
}
