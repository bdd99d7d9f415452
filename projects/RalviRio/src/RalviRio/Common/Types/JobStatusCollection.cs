using System.Collections.Generic;

namespace RalviRio.Common.Types {

	/// <summary>
	/// A list of JobStatus as the server returns it.
	/// </summary>
	public class JobStatusCollection : List<JobStatus> {
	}
}
