/*
 * Holds a snapshot of a job's runtime state (progress, start and completion times, running and
 * cancelling flags) around a Job instance. The enabled flag and next start time are derived from
 * the wrapped job and its schedule, not stored separately. Serialize and Deserialize frame the
 * nested Job record with their own version byte and optional-value flags. Equals compares those
 * fields and the derived values, so two snapshots of the same job are equal even if other job
 * fields differ.
 */
namespace RalviRio.Common.Types
{
    using System;
    using System.IO;

    /// <summary>
    /// Defines the current status of a job.
    /// </summary>
    public sealed class JobStatus : IEquatable<JobStatus>
    {
        /// <summary>
        /// Gets or sets the Job.
        /// </summary>
        public Job Job { get; set; }

        /// <summary>
        /// Gets the job ID.
        /// </summary>
        public long JobID
        {
            get
            {
                // With no job attached the ID reads as 0, so two job-less statuses report the same
                // ID in Equals.
                if (this.Job == null)
                {
                    return 0;
                }

                return this.Job.ID;
            }
        }

        /// <summary>
        /// Gets or sets the job progress as a percentage (0 to 100.)
        /// </summary>
        public int ProgressPercentage { get; set; }

        /// <summary>
        /// Gets or sets the start date and time of the job as UTC or null if this
        /// job is not running.
        /// </summary>
        public DateTime? StartDateTimeUtc { get; set; }

        /// <summary>
        /// Completed date and time of the job as UTC or null if this
        /// job is not completed yet.
        /// </summary>
        public DateTime? CompletedDateTimeUtc { get; set; }

        /// <summary>
        /// Gets the next start date and time of the job as UTC
        /// or null if this job is not on a schedule or not running.
        /// </summary>
        public DateTime? NextStartDateTimeUtc
        {
            get
            {
                // A disabled job reports no next start even if Job.NextStartDateTimeUtc holds a
                // value, so callers never see a pending start for a disabled schedule.
                if (this.Job == null || !this.IsEnabled)
                {
                    return null;
                }

                return this.Job.NextStartDateTimeUtc;
            }
        }

        /// <summary>
        /// Gets whether this job is enabled or not.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (this.Job == null)
                {
                    return false;
                }

                // Requires Job.JobSchedule to be set once Job is non-null.
                return this.Job.JobSchedule.Enabled;
            }
        }

        /// <summary>
        /// Gets or sets whether this job is running.
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Gets or sets whether this job is cancelling.
        /// </summary>
        public bool IsCancellationPending { get; set; }

        /// <summary>
        /// Serializes this object.
        /// </summary>
        /// <param name="writer">The stream to serialize this object to.</param>
        public void Serialize(BinaryWriter writer)
        {
            // Outer version byte; the nested Job record carries its own version byte after it.
            writer.Write((byte)1);
            // Job must be set here, although the getters above tolerate a null Job.
            this.Job.Serialize(writer);
            writer.Write(this.ProgressPercentage);
            // Each optional time is a flag followed by the value only when the flag is true.
            writer.Write(this.StartDateTimeUtc != null);

            if (this.StartDateTimeUtc != null)
            {
                writer.Write((DateTime)this.StartDateTimeUtc);
            }

            writer.Write(this.CompletedDateTimeUtc != null);

            if (this.CompletedDateTimeUtc != null)
            {
                writer.Write((DateTime)this.CompletedDateTimeUtc);
            }

            // The two flags come last, in the order Deserialize reads them.
            writer.Write(this.IsRunning);
            writer.Write(this.IsCancellationPending);
        }

        /// <summary>
        /// Deserializes this instance.
        /// </summary>
        /// <param name="reader">The stream to deserialize this object from.</param>
        /// <returns>The JobStatus instance.</returns>
        public static JobStatus Deserialize(BinaryReader reader)
        {
            // The version is checked before the instance is built, then the nested Job is read
            // with its own version check.
            reader.CheckVersion(1);
            var js = new JobStatus();
            js.Job = Job.Deserialize(reader);
            js.ProgressPercentage = reader.ReadInt32();

            if (reader.ReadBoolean())
            {
                js.StartDateTimeUtc = reader.ReadDateTime();
            }

            if (reader.ReadBoolean())
            {
                js.CompletedDateTimeUtc = reader.ReadDateTime();
            }

            js.IsRunning = reader.ReadBoolean();
            js.IsCancellationPending = reader.ReadBoolean();
            return js;
        }

        /// <summary>
        /// Indicates whether the current object equals another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(JobStatus other)
        {
            // A null argument is never equal, so no field is dereferenced.
            if (other == null)
            {
                return false;
            }

            // Only the job ID is compared, not the whole Job, and the derived NextStartDateTimeUtc
            // and IsEnabled are evaluated on both sides, so a schedule change alone makes two
            // statuses differ.
            return this.JobID == other.JobID &&
                this.ProgressPercentage == other.ProgressPercentage &&
                this.StartDateTimeUtc == other.StartDateTimeUtc &&
                this.CompletedDateTimeUtc == other.CompletedDateTimeUtc &&
                this.NextStartDateTimeUtc == other.NextStartDateTimeUtc &&
                this.IsEnabled == other.IsEnabled &&
                this.IsRunning == other.IsRunning &&
                this.IsCancellationPending == other.IsCancellationPending;
        }
    }
}
