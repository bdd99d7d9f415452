using System;

namespace RalviRio.RestApi.Models
{
	internal sealed class MessageArchiveInformation : IMessageArchiveInformation
	{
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
		/// Represents the date the item was archived
		/// </summary>
		public DateTime ArchiveDateUtc
		{
			get;
			set;
		}

		/// <summary>
		/// Path of the folder inside the archive
		/// </summary>
		public string Folder
		{
			get;
			set;
		}

		public bool IsOutgoing
		{
			get;
			set;
		}
	}
}
