using System.Collections.Generic;

namespace RalviRio.Common.Types {

	/// <summary>
	/// A list of JobResultInfo as the server returns it.
	/// </summary>
	public class JobResultCollection : List<JobResultInfo> {
	}
}
