/*
 * When a scheduled job runs (Job.JobSchedule; ScheduleCalculator works out the next run): once at a
 * date, every few minutes, daily at a time, weekly on a day at a time, or monthly on a day of the
 * month (or the first to fourth or last given weekday) at a time, in a time zone, from a start date.
 * A schedule is valid when its kind has what it needs. Written as JSON with the job and in binary
 * after the job's own fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace RalviRio.Common.Types
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class JobSchedule
    {
        /// <summary>
        /// The intervals, in minutes, an interval schedule may have; each divides a day.
        /// </summary>
        private static readonly int[] Intervals = { 5, 10, 15, 30, 60, 120, 180, 240, 360, 480, 720 };

        [JsonProperty("kind")]
        public ScheduleKind Kind { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("timeZoneID")]
        public string TimeZoneID { get; set; }

        /// <summary>
        /// The first time the schedule may run.
        /// </summary>
        [JsonProperty("startDateUtc")]
        public DateTime StartDateUtc { get; set; } = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

        [JsonProperty("date")]
        public DateTime? Date { get; set; }

        [JsonProperty("time")]
        public TimeSpan? Time { get; set; }

        /// <summary>
        /// Minutes between two runs of an interval schedule.
        /// </summary>
        [JsonProperty("interval")]
        public int? Interval { get; set; }

        [JsonProperty("dayOfWeek")]
        public DayOfWeek? DayOfWeek { get; set; }

        /// <summary>
        /// The day of the month, or with DayOfWeek the first to fourth such weekday; none means the
        /// last.
        /// </summary>
        [JsonProperty("dayOfMonth")]
        public int? DayOfMonth { get; set; }

        /// <summary>
        /// The day of the month as the schedule's JSON writes it (null: the last), for the telemetry.
        /// </summary>
        public int? __JsonDayOfMonth
        {
            get { return DayOfMonth; }
        }

        /// <summary>
        /// The weekday as the schedule's JSON writes it (0 = Sunday … 6 = Saturday), for the telemetry.
        /// </summary>
        public int? __JsonDayOfWeek
        {
            get { return (int?)DayOfWeek; }
        }

        /// <summary>
        /// The display name of TimeZoneID, filled in for the job list.
        /// </summary>
        public string TimeZoneDisplayName { get; set; }

        public bool IsValid
        {
            get
            {
                if (TimeZoneID == null)
                {
                    return false;
                }

                switch (Kind)
                {
                    case ScheduleKind.Once:
                        return Date != null;
                    case ScheduleKind.Interval:
                        return Interval != null && Intervals.Contains(Interval.Value);
                    case ScheduleKind.Daily:
                        return Time != null;
                    case ScheduleKind.Weekly:
                        return Time != null && DayOfWeek != null;
                    case ScheduleKind.Monthly:
                        return Time != null;
                    default:
                        return false;
                }
            }
        }

        public static int[] ValidIntervals()
        {
            return (int[])Intervals.Clone();
        }

        /// <summary>
        /// The valid intervals with their display text.
        /// </summary>
        public static IEnumerable<Tuple<int, string>> GetIntervals()
        {
            return Intervals.Select(minutes => Tuple.Create(minutes, FormatMinutes(minutes)));
        }

        /// <summary>
        /// The valid interval closest to the given minutes (the smaller one on a tie).
        /// </summary>
        public static int FindNearestInterval(int minutes)
        {
            return Intervals.OrderBy(interval => Math.Abs(interval - minutes)).ThenBy(interval => interval).First();
        }

        private static string FormatMinutes(int minutes)
        {
            if (minutes % 60 == 0)
            {
                return (minutes / 60).ToString(CultureInfo.CurrentCulture) + (minutes == 60 ? " hour" : " hours");
            }
            return minutes.ToString(CultureInfo.CurrentCulture) + " minutes";
        }

        public string ToDisplayString()
        {
            string time = Time != null ? new DateTime(Time.Value.Ticks).ToString("t", CultureInfo.CurrentCulture) : null;
            switch (Kind)
            {
                case ScheduleKind.Once:
                    return Date != null ? "Once on " + Date.Value.ToString("g", CultureInfo.CurrentCulture) : "Once";
                case ScheduleKind.Interval:
                    return Interval != null ? "Every " + FormatMinutes(Interval.Value) : "Interval";
                case ScheduleKind.Daily:
                    return "Daily at " + time;
                case ScheduleKind.Weekly:
                    return "Weekly on " + DayOfWeek + " at " + time;
                case ScheduleKind.Monthly:
                    string day = DayOfMonth != null ? DayOfMonth.Value.ToString(CultureInfo.CurrentCulture) : "last";
                    return "Monthly on the " + day + (DayOfWeek != null ? " " + DayOfWeek : ". day") + " at " + time;
                default:
                    return Kind.ToString();
            }
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write((byte)1);
            writer.Write((int)Kind);
            writer.Write(Enabled);
            SerializationHelper.WriteString(writer, TimeZoneID);
            writer.Write(StartDateUtc.ToBinary());
            writer.Write(Date != null);
            if (Date != null)
            {
                writer.Write(Date.Value.ToBinary());
            }
            writer.Write(Time != null);
            if (Time != null)
            {
                writer.Write(Time.Value.Ticks);
            }
            writer.Write(Interval != null);
            if (Interval != null)
            {
                writer.Write(Interval.Value);
            }
            writer.Write(DayOfWeek != null);
            if (DayOfWeek != null)
            {
                writer.Write((int)DayOfWeek.Value);
            }
            writer.Write(DayOfMonth != null);
            if (DayOfMonth != null)
            {
                writer.Write(DayOfMonth.Value);
            }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static JobSchedule Deserialize(string text)
        {
            return JsonConvert.DeserializeObject<JobSchedule>(text);
        }

        public static JobSchedule Deserialize(BinaryReader reader)
        {
            byte version = reader.ReadByte();
            if (version != 1)
            {
                throw new InvalidDataException("Unknown job schedule version " + version);
            }

            JobSchedule schedule = new JobSchedule();
            schedule.Kind = (ScheduleKind)reader.ReadInt32();
            schedule.Enabled = reader.ReadBoolean();
            schedule.TimeZoneID = SerializationHelper.ReadString(reader);
            schedule.StartDateUtc = DateTime.FromBinary(reader.ReadInt64());
            if (reader.ReadBoolean())
            {
                schedule.Date = DateTime.FromBinary(reader.ReadInt64());
            }
            if (reader.ReadBoolean())
            {
                schedule.Time = new TimeSpan(reader.ReadInt64());
            }
            if (reader.ReadBoolean())
            {
                schedule.Interval = reader.ReadInt32();
            }
            if (reader.ReadBoolean())
            {
                schedule.DayOfWeek = (DayOfWeek)reader.ReadInt32();
            }
            if (reader.ReadBoolean())
            {
                schedule.DayOfMonth = reader.ReadInt32();
            }
            return schedule;
        }
    }
}
