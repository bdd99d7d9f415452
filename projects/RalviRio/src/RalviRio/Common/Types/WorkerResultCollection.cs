using System.Collections.Generic;

namespace RalviRio.Common.Types {

	/// <summary>
	/// A list of WorkerResultInfo as the server returns it.
	/// </summary>
	public class WorkerResultCollection : List<WorkerResultInfo> {
	}
}
