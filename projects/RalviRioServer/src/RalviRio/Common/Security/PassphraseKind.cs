/*
 * Passphrase kinds, Untyped or ProductKey, written to JSON by name.
 */
namespace RalviRio.Common.Security
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[JsonConverter(typeof(StringEnumConverter))]
	internal enum PassphraseKind
	{
		Untyped = 0,
		ProductKey = 1,
	}
}
