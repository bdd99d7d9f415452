/*
 * Mutable description of one component: its type, logical path, name, caption, selection flags and
 * file groups.
 */
using System.Collections.Generic;

namespace RalviRio.Vss
{
	public class VssComponent
	{
		/// <summary>
		/// Starts with an empty file list so callers can add to it at once, but the setter can
		/// still replace it with null.
		/// </summary>
		public VssComponent()
		{
			FileGroupFiles = new List<VssFileGroupFiles>();
		}

		public VssComponentType ComponentType { get; set; }

		public string LogicalPath { get; set; }

		public string Name { get; set; }

		public string Caption { get; set; }

		public bool Selectable { get; set; }

		public bool SelectableForRestore { get; set; }

		public List<VssFileGroupFiles> FileGroupFiles { get; set; }
	}
}
