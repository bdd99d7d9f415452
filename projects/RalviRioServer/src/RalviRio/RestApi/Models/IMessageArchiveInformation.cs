using System;

namespace RalviRio.RestApi.Models
{
	/// <summary>
	/// Where and when a message was archived.
	/// </summary>
	internal interface IMessageArchiveInformation
	{
		int Gid { get; set; }

		long Mid { get; set; }

		DateTime ArchiveDateUtc { get; set; }

		string Folder { get; set; }

		bool IsOutgoing { get; set; }
	}
}
