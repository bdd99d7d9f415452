/*
 * Holds the component list passed to Identify handlers; the list starts empty.
 */
using System.Collections.Generic;

namespace RalviRio.Vss
{
	public class VssWriterMetadata
	{
		public VssWriterMetadata()
		{
			VssComponents = new List<VssComponent>();
		}

		public List<VssComponent> VssComponents { get; set; }
	}
}
