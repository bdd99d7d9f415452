/*
 * Converts an internal folder access flag set into the outward access mode flags, by registering a
 * converter on the static AutoMapper configuration when the profile is configured.
 */
using AutoMapper;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
	public sealed class FolderAccessModeProfile : Profile
	{
		public override string ProfileName {
			get {
				return az.ctz.Get(308463);
			}
		}

		protected override void Configure()
		{
			Mapper.CreateMap<RalviRio.Common.Types.FolderAccess, RalviRio.RestApi.Models.FolderAccessMode>().ConvertUsing(delegate(RalviRio.Common.Types.FolderAccess a)
			{
				// If every bit of Full is present, the result is Full and the finer checks are
				// skipped. Otherwise Delete, Read and Write are copied one at a time, so
				// Read|Write becomes Read|Write and any other bits are dropped.
				if ((a & RalviRio.Common.Types.FolderAccess.Full) == RalviRio.Common.Types.FolderAccess.Full)
				{
					return RalviRio.RestApi.Models.FolderAccessMode.Full;
				}
				RalviRio.RestApi.Models.FolderAccessMode folderAccessMode = RalviRio.RestApi.Models.FolderAccessMode.None;
				if ((a & RalviRio.Common.Types.FolderAccess.Delete) == RalviRio.Common.Types.FolderAccess.Delete)
				{
					folderAccessMode |= RalviRio.RestApi.Models.FolderAccessMode.Delete;
				}
				if ((a & RalviRio.Common.Types.FolderAccess.Read) == RalviRio.Common.Types.FolderAccess.Read)
				{
					folderAccessMode |= RalviRio.RestApi.Models.FolderAccessMode.Read;
				}
				if ((a & RalviRio.Common.Types.FolderAccess.Write) == RalviRio.Common.Types.FolderAccess.Write)
				{
					folderAccessMode |= RalviRio.RestApi.Models.FolderAccessMode.Write;
				}
				return folderAccessMode;
			});
		}
	}
}
