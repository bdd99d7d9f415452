/*
 * Asks ScheduleCalculator for the next run of schedules built in the UTC zone, so the local and
 * UTC times coincide. It covers weekly, monthly, once and daily kinds, the list of runs missed
 * between two instants, and the rejection of non-UTC input. Disabled or incomplete schedules yield
 * null.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Server
{
    /// <summary>When the job scheduler runs a scheduled job next (ScheduleCalculator, as JobSchedulerManager asks it).</summary>
    public class ScheduleCalculatorTests
    {
        /// <summary>
        /// Builds UTC instants, because the calculator throws ArgumentException for Local times.
        /// </summary>
        private static DateTime Utc(int year, int month, int day, int hour = 0, int minute = 0)
        {
            return new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Utc);
        }

        private static JobSchedule Schedule(ScheduleKind kind)
        {
            // Every schedule starts enabled in the UTC zone; each test then sets only the fields
            // its kind needs.
            return new JobSchedule { Kind = kind, Enabled = true, TimeZoneID = "UTC" };
        }

        [Fact]
        public void WeeklyAndMonthlySchedulesFindTheirNextDay()
        {
            JobSchedule weekly = Schedule(ScheduleKind.Weekly);
            weekly.DayOfWeek = DayOfWeek.Monday;
            weekly.Time = new TimeSpan(8, 30, 0);
            // The start is a Wednesday at 10:00, so the next Monday at 08:30 falls five days
            // later.
            Assert.Equal(Utc(2026, 12, 21, 8, 30), ScheduleCalculator.NextScheduledTimeUtc(weekly, Utc(2026, 12, 16, 10)));

            JobSchedule lastDayOfMonth = Schedule(ScheduleKind.Monthly);
            lastDayOfMonth.Time = new TimeSpan(23, 0, 0);
            // With no DayOfMonth set, the test expects the month's last day: the 28th in a
            // non-leap February.
            Assert.Equal(Utc(2026, 2, 28, 23), ScheduleCalculator.NextScheduledTimeUtc(lastDayOfMonth, Utc(2026, 2, 10)));

            JobSchedule secondTuesday = Schedule(ScheduleKind.Monthly);
            secondTuesday.DayOfMonth = 2;
            secondTuesday.DayOfWeek = DayOfWeek.Tuesday;
            secondTuesday.Time = new TimeSpan(8, 0, 0);
            // DayOfMonth 2 with Tuesday means the second Tuesday; the month starts on a Tuesday,
            // so the run is on the 8th.
            Assert.Equal(Utc(2026, 12, 8, 8), ScheduleCalculator.NextScheduledTimeUtc(secondTuesday, Utc(2026, 12, 1)));
        }

        [Fact]
        public void AMonthlyScheduleOnTheFifthWeekdaySkipsMonthsWithOnlyFour()
        {
            JobSchedule fifthFriday = Schedule(ScheduleKind.Monthly);
            fifthFriday.DayOfMonth = 5;
            fifthFriday.DayOfWeek = DayOfWeek.Friday;
            fifthFriday.Time = new TimeSpan(8, 0, 0);
            // December's Fridays fall on the 4th, 11th, 18th and 25th, only four, so the run moves
            // to January's fifth Friday, the 29th.
            Assert.Equal(Utc(2027, 1, 29, 8), ScheduleCalculator.NextScheduledTimeUtc(fifthFriday, Utc(2026, 12, 1)));
        }

        [Fact]
        public void AOnceScheduleWithSecondsRunsOnceAndThenNoMore()
        {
            JobSchedule once = Schedule(ScheduleKind.Once);
            once.Date = new DateTime(2026, 12, 10, 23, 12, 33);
            DateTime at = new DateTime(2026, 12, 10, 23, 12, 33, DateTimeKind.Utc);

            // The seconds in Date are kept in the result, and the run lies inside the window from
            // 23:00 to the next midnight.
            Assert.Equal(at, ScheduleCalculator.NextScheduledTimeUtc(once, Utc(2026, 12, 10, 23), Utc(2026, 12, 11), out List<DateTime> missed));
            // Asking again 300 ms after the run finds nothing, so a Once schedule fires a single
            // time.
            Assert.Null(ScheduleCalculator.NextScheduledTimeUtc(once, at.AddMilliseconds(300), Utc(2026, 12, 11)));
        }

        [Fact]
        public void RunsMissedWhileTheServerWasDownAreCounted()
        {
            JobSchedule daily = Schedule(ScheduleKind.Daily);
            daily.Time = new TimeSpan(2, 0, 0);

            // From midnight on the 10th to noon on the 13th, the 02:00 runs of four days fall
            // inside the window.
            DateTime? last = ScheduleCalculator.NextScheduledTimeUtc(daily, Utc(2026, 12, 10), Utc(2026, 12, 13, 12), out List<DateTime> missed);

            Assert.Equal(Utc(2026, 12, 13, 2), last);
            // The missed list also includes the run that is returned as the latest.
            Assert.Equal(new[] { Utc(2026, 12, 10, 2), Utc(2026, 12, 11, 2), Utc(2026, 12, 12, 2), Utc(2026, 12, 13, 2) }, missed);
        }

        [Fact]
        public void DisabledOrInvalidSchedulesNeverRunAndTimesMustBeUtc()
        {
            JobSchedule daily = Schedule(ScheduleKind.Daily);
            daily.Time = new TimeSpan(2, 0, 0);
            daily.Enabled = false;
            Assert.Null(ScheduleCalculator.NextScheduledTimeUtc(daily, Utc(2026, 12, 10)));

            JobSchedule weeklyWithoutDay = Schedule(ScheduleKind.Weekly);
            weeklyWithoutDay.Time = new TimeSpan(2, 0, 0);
            // A weekly schedule without a DayOfWeek never runs.
            Assert.Null(ScheduleCalculator.NextScheduledTimeUtc(weeklyWithoutDay, Utc(2026, 12, 10)));

            daily.Enabled = true;
            // The schedule is enabled again here, so the exception comes from the Local kind of
            // the time alone.
            Assert.Throws<ArgumentException>(() => ScheduleCalculator.NextScheduledTimeUtc(daily, new DateTime(2026, 12, 10, 0, 0, 0, DateTimeKind.Local)));
        }
    }
}
