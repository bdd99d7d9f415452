/*
 * Search filter combining a free-text Query, flags choosing which message parts it is matched
 * against, and optional sender, recipient, folder, priority, date, archive date, attachment and
 * size limits. The class is not sealed: SavedSearchMessageCriteria extends it with relative date
 * ranges.
 */
using System;

namespace RalviRio.RestApi.Models
{
	internal class MessageSearchCriteria
	{
		public string Query
		{
			get;
			set;
		}

		public bool QuerySubject
		{
			get;
			set;
		}

		public bool QueryFromToCcBcc
		{
			get;
			set;
		}

		public bool QueryMessageBody
		{
			get;
			set;
		}

		public bool QueryAttachments
		{
			get;
			set;
		}

		public bool QueryAttachmentContents
		{
			get;
			set;
		}

		public string From
		{
			get;
			set;
		}

		public string To
		{
			get;
			set;
		}

		public string Folder
		{
			get;
			set;
		}

		public PriorityEnum Priority
		{
			get;
			set;
		}

		public DateTime? DateRangeFrom
		{
			get;
			set;
		}

		public DateTime? DateRangeTo
		{
			get;
			set;
		}

		public DateTime? ArchiveDateRangeFrom
		{
			get;
			set;
		}

		public DateTime? ArchiveDateRangeTo
		{
			get;
			set;
		}

		public bool? HasAttachments
		{
			get;
			set;
		}

		public long? SizeMax
		{
			get;
			set;
		}

		public long? SizeMin
		{
			get;
			set;
		}

		public bool FolderRecurse
		{
			get;
			set;
		}
	}
}
