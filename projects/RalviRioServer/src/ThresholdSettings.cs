/// <summary>
/// How many days before the licence or the support contract ends the status report warns of it.
/// </summary>
internal static class ThresholdSettings
{
	public const int SoonExpiringDaysLicense = RalviRio.Common.Constants.SoonExpiringDaysLicense;
	public const int SoonExpiringDaysSupport = RalviRio.Common.Constants.SoonExpiringDaysSupport;
}
