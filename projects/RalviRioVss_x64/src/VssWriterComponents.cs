/*
 * Wraps a component list, created empty, used as the payload of the component-carrying writer
 * events.
 */
using System.Collections.Generic;

namespace RalviRio.Vss
{
	public class VssWriterComponents
	{
		public VssWriterComponents()
		{
			VssComponents = new List<VssComponent>();
		}

		public List<VssComponent> VssComponents { get; set; }
	}
}
