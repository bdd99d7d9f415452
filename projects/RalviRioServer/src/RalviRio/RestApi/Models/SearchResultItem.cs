using System;

namespace RalviRio.RestApi.Models
{
	internal sealed class SearchResultItem
	{
		public int? Index
		{
			get;
			set;
		}

		public int Gid
		{
			get;
			set;
		}

		public long Mid
		{
			get;
			set;
		}

        /// <summary>
        /// Folder in which the result item resides
        /// </summary>
        public string Folder
        {
			get;
			set;
		}

        /// <summary>
        /// Archival date of the item
        /// </summary>
        public DateTime Date
        {
			get;
			set;
		}

        /// <summary>
        /// Contains the primary recipient of a message
        /// </summary>
        public string FromOrTo
        {
			get;
			set;
		}

        /// <summary>
        /// Contains the subject of the message
        /// </summary>
        public string Subject
        {
			get;
			set;
		}

        /// <summary>
        /// Has the message result item an attachment?
        /// </summary>
        public bool HasAttachment
        {
			get;
			set;
		}

        /// <summary>
        /// Is the message result item an outgoing message?
        /// </summary>
        public bool IsOutgoing
        {
			get;
			set;
		}
	}
}
