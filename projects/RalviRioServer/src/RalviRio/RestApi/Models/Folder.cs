/*
 * Tree node for an archive folder; HasChildren is set independently of whether ChildFolders is
 * filled.
 */
using System.Collections.Generic;

namespace RalviRio.RestApi.Models
{
	internal sealed class Folder
	{
		public string Name
		{
			get;
			set;
		}

		public string FullPath
		{
			get;
			set;
		}

		public IEnumerable<Folder> ChildFolders
		{
			get;
			set;
		}

		public bool HasChildren
		{
			get;
			set;
		}
	}
}
