/*
 * Carries a time zone as plain data (ID, display name, and whether it is the server's local zone
 * or UTC) so it can be written to a versioned binary stream. The public constructor captures these
 * from a System.TimeZoneInfo; ConvertToTimeZoneInfo maps back by looking the ID up on the current
 * machine. The Local and Utc flags are fixed when the object is built and are kept as stored
 * through Serialize and Deserialize.
 */
using System;
using System.IO;

namespace RalviRio.Common.Types
{
    /// <summary>
    /// Defines the properties of tenant time zone.
    /// </summary>
    public sealed class MSTimeZoneInfo
    {
        /// <summary>
        /// Gets or sets the ID of this time zone.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the display name of this time zone.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets whether this time zone is the local time of the RalviRio server.
        /// </summary>
        public bool Local { get; set; }

        /// <summary>
        /// Gets or sets whether this time zone is UTC.
        /// </summary>
        public bool Utc { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSTimeZoneInfo"/> class.
        /// </summary>
        public MSTimeZoneInfo()
        {
            // needed for serialization
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSTimeZoneInfo"/> class.
        /// </summary>
        /// <param name="timeZoneInfo">The System.TimeZoneInfo instance.</param>
        public MSTimeZoneInfo(System.TimeZoneInfo timeZoneInfo)
        {
            this.ID = timeZoneInfo.Id;
            this.DisplayName = timeZoneInfo.DisplayName;
            // Local and Utc are decided by comparing IDs at construction time; the flags are not
            // recomputed later, so they reflect the machine and moment this instance was built.
            this.Local = timeZoneInfo.Id == System.TimeZoneInfo.Local.Id;
            this.Utc = timeZoneInfo.Id == System.TimeZoneInfo.Utc.Id;
        }

        /// <summary>
        /// Gets the equivalent System.TimeZoneInfo instance.
        /// </summary>
        /// <returns>The equivalent System.TimeZoneInfo instance.</returns>
        public TimeZoneInfo ConvertToTimeZoneInfo()
        {
            // FindSystemTimeZoneById throws TimeZoneNotFoundException when the ID is not installed
            // on this machine, so a zone read from another server may fail to convert.
            return TimeZoneInfo.FindSystemTimeZoneById(this.ID);
        }

        /// <summary>
        /// Serializes this object.
        /// </summary>
        /// <param name="writer">The stream to serialize this object to.</param>
        public void Serialize(BinaryWriter writer)
        {
            // Format version 1, checked by Deserialize.
            writer.Write((byte)1);
            // ID and DisplayName go through BinaryWriter.Write(string), which throws on null, so
            // both must be set.
            writer.Write(this.ID);
            writer.Write(this.DisplayName);
            writer.Write(this.Local);
            writer.Write(this.Utc);
        }

        /// <summary>
        /// Deserializes a <see cref="MSTimeZoneInfo"/> class instance.
        /// </summary>
        /// <param name="reader">The stream to deserialize the time zone from.</param>
        /// <returns>The de-serialized time zone.</returns>
        public static MSTimeZoneInfo Deserialize(BinaryReader reader)
        {
            var tzi = new MSTimeZoneInfo();
            reader.CheckVersion(1);
            tzi.ID = reader.ReadString();
            tzi.DisplayName = reader.ReadString();
            tzi.Local = reader.ReadBoolean();
            tzi.Utc = reader.ReadBoolean();
            return tzi;
        }
    }
}
