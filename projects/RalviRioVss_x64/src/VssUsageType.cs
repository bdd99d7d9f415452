/*
 * Usage kinds numbered 0 to 4, so VSS_UT_UNDEFINED is the default value.
 */
namespace RalviRio.Vss
{
	public enum VssUsageType
	{
		VSS_UT_UNDEFINED,

		VSS_UT_BOOTABLESYSTEMSTATE,

		VSS_UT_SYSTEMSERVICE,

		VSS_UT_USERDATA,

		VSS_UT_OTHER
	}
}
