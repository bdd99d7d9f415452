using System;

namespace RalviRio.Common.Types
{
	/// <summary>
	///     Folder right for searching.
	/// </summary>
	[Flags]
	public enum FolderAccess
	{
		/// <summary>
		///     Does not allow any access
		/// </summary>
		None = 0x00,
		/// <summary>
		///     Allows read access
		/// </summary>
		Read = 0x01,
		/// <summary>
		///     Allows write access
		/// </summary>
		Write = 0x02,
		/// <summary>
		///     Allows delete access
		/// </summary>
		Delete = 0x04,
		/// <summary>
		///     Allows full access
		/// </summary>
		Full = 0xFF
	}
}
