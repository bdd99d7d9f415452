using System;

namespace RalviRio.RestApi.Models
{
	/// <summary>
	/// A user's rights as the REST API reports them (the values of RalviRio.Common.Types.UserRights).
	/// </summary>
	[Flags]
	internal enum UserRights
	{
		None = 0x0000,
		Login = 0x0001,
		ChangePassword = 0x0002,
		Import = 0x0004,
		ModifyImportProfiles = 0x0008,
		Export = 0x0010,
		ModifyExportProfiles = 0x0020,
		Delete = 0x0040,
		All = 0xFFFF
	}
}
