/*
 * Defines a background job record that can be written two ways: as opt-in JSON through
 * Newtonsoft.Json, and as a versioned binary record through Serialize and Deserialize, which must
 * read and write fields in the same order. Only members marked with JsonProperty reach JSON, so
 * LastJobResultID and LastResultType travel only in the binary form. The enabled flag is not
 * stored in JSON on its own but read from the attached schedule. The binary form places the
 * schedule last and hands it to JobSchedule, so a job record and its schedule always move
 * as one unit.
 */
namespace RalviRio.Common.Types
{
    using System;
    using System.IO;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using RalviRio.Common.WorkerFramework;

    /// <summary>
    /// Defines the attributes of a background job.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class Job
    {
        /// <summary>
        /// Backing fields for the JSON-mapped properties; the properties neither check nor change
        /// what they store.
        /// </summary>
        long id;
        string name;
        string action;
        string owner;
        DateTime creationDateTimeUtc;

        /// <summary>
        /// Gets or sets the unique ID of this job.
        /// </summary>
        [JsonProperty("id")]
        public long ID
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of this job.
        /// </summary>
        [JsonProperty("name")]
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the action performed by the job, e.g. backup, repair, compact, etc.
        /// </summary>
        [JsonProperty("action")]
        public string Action
        {
            get
            {
                return this.action;
            }

            set
            {
                this.action = value;
            }
        }

        /// <summary>
        /// Gets or sets the Windows account, e.g. MyDomain\Username, that owns the job.
        /// </summary>
        [JsonProperty("owner")]
        public string Owner
        {
            get
            {
                return this.owner;
            }

            set
            {
                this.owner = value;
            }
        }

        /// <summary>
        /// Gets or sets the UTC time, i.e. local time without a timezone, the job was originally created.
        /// </summary>
        [JsonConverter(typeof(LocalTimeConverter))]
        [JsonProperty("creationDateTimeUtc")]
        public DateTime CreationDateTimeUtc
        {
            get
            {
                return this.creationDateTimeUtc;
            }

            set
            {
                this.creationDateTimeUtc = value;
            }
        }

        /// <summary>
        /// Gets or sets the UTC time, i.e. local time without a timezone, for the last time this job was started
        /// or null if the job was never run.
        /// </summary>
        [JsonProperty("lastStartDateTimeUtc", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(LocalTimeConverter))]
        public DateTime? LastStartDateTimeUtc { get; set; }

        /// <summary>
        /// Gets or sets the UTC time, i.e. local time without a timezone, for the last time this job was completed
        /// or null if this job did not complete yet (or was never run.)
        /// </summary>
        [JsonProperty("lastCompleteDateTimeUtc", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(LocalTimeConverter))]
        public DateTime? LastCompleteDateTimeUtc { get; set; }

        /// <summary>
        /// Gets or sets the UTC time, i.e. local time without a timezone, for the next time this job will be started according
        /// to its schedule or null if the job is not on a schedule or this job is not running.
        /// </summary>
        [JsonProperty("nextStartDateTimeUtc", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(LocalTimeConverter))]
        public DateTime? NextStartDateTimeUtc { get; set; }

        /// <summary>
        /// Gets or sets the ID of the last background job result or null if this job
        /// was never run.
        /// </summary>
        public long? LastJobResultID { get; set; }

        /// <summary>
        /// Gets or sets the ID of the last result type.
        /// </summary>
        public ManagedWorkerResultType LastResultType { get; set; }

        /// <summary>
        /// Gets whether this job is enabled or not.
        /// </summary>
        [JsonProperty("enabled")]
        public bool __JsonEnabled
        {
            get
            {
                // Reads through JobSchedule, so JobSchedule must be set before this job is written
                // to JSON, or a NullReferenceException is thrown.
                return JobSchedule.Enabled;
            }
        }

        /// <summary>
        /// Gets or sets the schedule of this job.
        /// </summary>
        [JsonProperty("schedule")]
        public JobSchedule JobSchedule { get; set; }

        /// <summary>
        /// Serializes this object.
        /// </summary>
        /// <param name="writer">The stream to serialize this object to.</param>
        public void Serialize(BinaryWriter writer)
        {
            // Format version byte; Deserialize accepts only version 1, so any change to the field
            // layout below must change both numbers together.
            writer.Write((byte)1);
            writer.Write(this.ID);
            // BinaryWriter.Write(string) throws on null, so Name and Action must be set; Owner may
            // be null because it goes through WriteNullString, which ReadNullString pairs with.
            writer.Write(this.Name);
            writer.Write(this.Action);
            writer.WriteNullString(this.Owner);
            writer.Write(this.CreationDateTimeUtc);
            // A missing time is written as DateTime.MinValue, which Deserialize turns back into
            // null; a real value of DateTime.MinValue therefore comes back as null.
            writer.Write(this.LastStartDateTimeUtc ?? DateTime.MinValue);
            writer.Write(this.LastCompleteDateTimeUtc ?? DateTime.MinValue);
            writer.Write(this.NextStartDateTimeUtc ?? DateTime.MinValue);

            // A presence flag comes before the value, so a null ID costs one byte and is never
            // confused with ID 0.
            if (this.LastJobResultID.HasValue)
            {
                writer.Write(true);
                writer.Write(this.LastJobResultID.Value);
            }
            else
            {
                writer.Write(false);
            }

            // The enum is stored as its integer value, so renumbering ManagedWorkerResultType
            // changes the meaning of records already written.
            writer.Write((int)this.LastResultType);
            // The schedule comes last and must not be null.
            this.JobSchedule.Serialize(writer);
        }

        /// <summary>
        /// Deserializes a job.
        /// </summary>
        /// <param name="reader">The stream to deserialize the job from.</param>
        /// <returns>The de-serialized job.</returns>
        public static Job Deserialize(BinaryReader reader)
        {
            var j = new Job();
            // The version byte is checked before any field is read, so a record in another format
            // fails at once instead of being misread.
            reader.CheckVersion(1);
            j.ID = reader.ReadInt64();
            j.Name = reader.ReadString();
            j.Action = reader.ReadString();
            j.Owner = reader.ReadNullString();
            j.CreationDateTimeUtc = reader.ReadDateTime();

            // Each of the three optional times is read back in the order Serialize wrote them; the
            // MinValue sentinel leaves the property null.
            var dateTime = reader.ReadDateTime();

            if (dateTime != DateTime.MinValue)
            {
                j.LastStartDateTimeUtc = dateTime;
            }

            dateTime = reader.ReadDateTime();

            if (dateTime != DateTime.MinValue)
            {
                j.LastCompleteDateTimeUtc = dateTime;
            }

            dateTime = reader.ReadDateTime();

            if (dateTime != DateTime.MinValue)
            {
                j.NextStartDateTimeUtc = dateTime;
            }

            // Mirrors the presence flag: the Int64 is read only when the flag is true, or the
            // stream position would drift.
            if (reader.ReadBoolean())
            {
                j.LastJobResultID = reader.ReadInt64();
            }

            // The integer is cast without range checks, so an unknown value becomes an undefined
            // enum member rather than an error.
            j.LastResultType = (ManagedWorkerResultType)reader.ReadInt32();
            j.JobSchedule = JobSchedule.Deserialize(reader);

            return j;
        }
    }
}
