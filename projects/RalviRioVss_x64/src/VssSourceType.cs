/*
 * Data source kinds numbered from zero, so VSS_ST_UNDEFINED is the default value.
 */
namespace RalviRio.Vss
{
	public enum VssSourceType
	{
		VSS_ST_UNDEFINED,

		VSS_ST_TRANSACTEDDB,

		VSS_ST_NONTRANSACTEDDB,

		VSS_ST_OTHER
	}
}
