using System;

/// <summary>
/// When the legacy automatic store creation next starts a new store: the first day of the next period.
/// </summary>
internal static class JobScheduleCalculator
{
	public static DateTime? CalculateNextRunTime(AutoCreateInterval interval)
	{
		switch (interval)
		{
			case AutoCreateInterval.Yearly:
				return new DateTime(DateTime.Now.Year + 1, 1, 1);
			default:
				return null;
		}
	}
}
