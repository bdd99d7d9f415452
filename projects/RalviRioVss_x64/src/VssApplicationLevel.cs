/*
 * Application levels: VSS_APP_AUTO is -1, and the other values count up from zero to three.
 */
namespace RalviRio.Vss
{
	public enum VssApplicationLevel
	{
		VSS_APP_UNKNOWN,

		VSS_APP_SYSTEM = 1,

		VSS_APP_BACK_END,

		VSS_APP_FRONT_END,

		VSS_APP_AUTO = -1
	}
}
