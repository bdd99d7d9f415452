/*
 * Key protection modes from None to MasterKey, numbered 0 to 5 and written to JSON as names by
 * StringEnumConverter.
 */
namespace RalviRio.Common.Security
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[JsonConverter(typeof(StringEnumConverter))]
	internal enum KeyMode
	{

		None = 0,

		Unprotected = 1,

		DPAPI = 2,

		Password = 3,

		Passphrase = 4,
		MasterKey = 5,
	}
}
