/*
 * Describes a directory group by name, description and an optional member count, and writes it to
 * a versioned binary stream. Sorting uses CompareTo, which orders groups by name without regard to
 * case. Name and Description may be null in the binary form; UserCount is framed by a presence
 * flag so that an unknown count stays distinct from zero.
 */
using System;
using System.IO;

namespace RalviRio.Common.Types
{
    /// <summary>
    /// Encapsulates directory information about a group.
    /// </summary>
    public sealed class DirectoryGroupInfo : IComparable<DirectoryGroupInfo>
    {
        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the group description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the number of users in the group or null if unknown.
        /// </summary>
        public int? UserCount { get; set; }

        /// <summary>
        /// Initializes a new instance of the DirectoryGroupInfo class.
        /// </summary>
        public DirectoryGroupInfo()
        {
            // needed for serialization
        }

        /// <summary>
        /// Initializes a new instance of the DirectoryGroupInfo class.
        /// </summary>
        /// <param name="name">The name of the group.</param>
        /// <param name="description">The group description or null.</param>
        /// <param name="userCount">The number of users in the group or null if unknown.</param>
        public DirectoryGroupInfo(string name, string description, int? userCount)
        {
            this.Name = name;
            this.Description = description;
            this.UserCount = userCount;
        }

        /// <summary>
        /// Implements the IComparable interface.
        /// </summary>
        /// <param name="other">The other group to compare with.</param>
        /// <returns>-1 if this group is lesser than the other group, 0 if they are the same, 1 if this group is greater than the other group.</returns>
        public int CompareTo(DirectoryGroupInfo other)
        {
            // Ordering ignores case under the invariant culture, so "Sales" and "sales" compare as
            // 0; a null Name sorts before any text, but a null other throws.
            return String.Compare(this.Name, other.Name, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Serializes this item to the specified writer.
        /// </summary>
        /// <param name="writer">The writer to serialze this item to.</param>
        public void Serialize(BinaryWriter writer)
        {
            // Format version 2; Deserialize accepts only this version, so a stream with any other
            // version byte is rejected by CheckVersion.
            writer.Write((byte)2);
            writer.WriteNullString(this.Name);
            writer.WriteNullString(this.Description);

            // A presence flag is written first and the count only when known, so a null count is
            // not read back as 0.
            writer.Write(this.UserCount != null);
            if (this.UserCount != null)
            {
                writer.Write(this.UserCount.Value);
            }
        }

        /// <summary>
        /// Deserializes a DirectoryGroupInfo item that was serialized using Serialize.
        /// </summary>
        /// <param name="reader">The reader to read the information from.</param>
        /// <returns>The created instance.</returns>
        public static DirectoryGroupInfo Deserialize(BinaryReader reader)
        {
            // The version is checked before the object is created, so a mismatched stream fails
            // without producing a partial instance.
            reader.CheckVersion(2);

            var di = new DirectoryGroupInfo();
            di.Name = reader.ReadNullString();
            di.Description = reader.ReadNullString();
            // Reads the count only when the flag is true, mirroring Serialize.
            if (reader.ReadBoolean())
            {
                di.UserCount = reader.ReadInt32();
            }
            return di;
        }
    }
}
