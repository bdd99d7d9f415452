/*
 * The type of a management API argument (ApiArgument, ApiMethodInfo): how its text value from the
 * request is parsed and how the metadata describes it.
 */
internal enum ApiArgumentType
{
	String,
	Int32,
	Int64,
	UInt64,
	Bool,
	DateTime,
	TimeZoneInfo,
	Json,
}
