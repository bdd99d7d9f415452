/*
 * Combinable folder rights. Full is 0xFF, which includes Read, Write, Delete and five higher bits.
 */
namespace RalviRio.RestApi.Models
{
	using System;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[Flags]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum FolderAccessMode
	{
		None = 0,
		Read = 1,
		Write = 2,
		Delete = 4,
		Full = 0xFF,
	}
}
