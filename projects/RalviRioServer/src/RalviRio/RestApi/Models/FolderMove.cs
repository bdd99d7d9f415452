/*
 * Request for moving a folder, naming the source archive and path and the target archive and path;
 * all four are required, and a missing one yields the localized SR.RequiredField message.
 */
using System.ComponentModel.DataAnnotations;

namespace RalviRio.RestApi.Models
{
	internal sealed class FolderMove
	{
		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string OldArchiveName
		{
			get;
			set;
		}

		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string OldPath
		{
			get;
			set;
		}

		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string NewArchiveName
		{
			get;
			set;
		}

		[Required(ErrorMessageResourceType = typeof(SR), ErrorMessageResourceName = nameof(SR.RequiredField))]
		public string NewPath
		{
			get;
			set;
		}
	}
}
