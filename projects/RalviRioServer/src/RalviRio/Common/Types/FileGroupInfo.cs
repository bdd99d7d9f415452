/*
 * Describes an archive storage group: its identity, requested open or closed state, any error from
 * opening it, optional statistics and backend-specific properties. IsOpen combines the requested
 * state with the error text. Serialize and Deserialize write a version-3 binary record; each
 * optional value is framed by a presence flag and the properties are written last.
 * GetFileLocationsDisplayString turns the backend properties into a multi-line text whose lines
 * depend on the backend type.
 */
namespace RalviRio.Common.Types
{
    using System;
    using System.IO;

    using RalviRio.Common;
    using RalviRio.Common.Logic;

    /// <summary>
    /// Defines the attributes of a file group.
    /// </summary>
    public sealed class FileGroupInfo : IComparable<FileGroupInfo>
    {
        /// <summary>
        /// Gets or sets the databaseprivate unique ID.
        /// </summary>
        public int FileGroupID { get; set; }

        /// <summary>
        /// Gets or sets the user-defined name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the group. This value remains stable
        /// even if the files are moved to a different location.
        /// </summary>
        public string Identity { get; set; }

        /// <summary>
        /// Gets or sets if this file group is in an opened state.
        /// </summary>
        public FileGroupState RequestedState { get; set; }

        /// <summary>
        /// Gets or sets the kind of error that caused the opening of the file group to fail.
        /// </summary>
        public FileGroupErrorKind ErrorKind { get; set; }

        /// <summary>
        /// Gets or sets the error reason if opening the file group failed or null.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Gets or sets if this file group needs format upgrades to provide all functionality.
        /// </summary>
        public bool? NeedsUpgrade { get; set; }

        /// <summary>
        /// Gets or sets the number of files and messages in the in the database file or null if not known.
        /// </summary>
        public long? StatCount { get; set; }

        /// <summary>
        /// Gets or sets the total size, in bytes, of all messages and files in the database file or
        /// null if not known.
        /// </summary>
        public long? StatSize { get; set; }

        /// <summary>
        /// Gets or sets properties of this file group.
        /// </summary>
        public FileGroupProperties Properties { get; set; }

        /// <summary>
        /// Gets if this file group is open.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                // A group counts as open only if it was not requested closed and no error is
                // recorded, so a group requested open that failed with an error reports false.
                return this.RequestedState != FileGroupState.Disabled && this.Error == null;
            }
        }

        /// <summary>
        /// Serializes this object.
        /// </summary>
        /// <param name="writer">The stream to serialize this object to.</param>
        public void Serialize(BinaryWriter writer)
        {
            // Format version 3; Deserialize accepts only this version.
            writer.Write((byte)3);
            writer.Write(this.FileGroupID);
            // Name and Identity use the explicit-encoding string form, which Deserialize reads
            // back with ReadExplicitEncodingString; Error may be null through WriteNullString.
            writer.WriteExplicitEncodingString(this.Name);
            writer.WriteExplicitEncodingString(this.Identity);
            writer.Write((int)this.RequestedState);
            writer.Write((int)this.ErrorKind);
            writer.WriteNullString(this.Error);

            // Each nullable value is written as a presence flag, then the value only when present,
            // so null stays distinct from false or 0.
            if (this.NeedsUpgrade == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                writer.Write((bool)this.NeedsUpgrade);
            }

            if (this.StatCount == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                writer.Write((long)this.StatCount);
            }

            if (this.StatSize == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                writer.Write((long)this.StatSize);
            }

            // Properties must be set, since its own Serialize writes the tail of the record.
            this.Properties.Serialize(writer);
        }

        /// <summary>
        /// Deserializes this object.
        /// </summary>
        /// <param name="reader">The stream to deserialize this object from.</param>
        /// <returns>The de-serialized file group.</returns>
        public static FileGroupInfo Deserialize(BinaryReader reader)
        {
            var fgi = new FileGroupInfo();
            // The version is checked before any field is read.
            reader.CheckVersion(3);
            fgi.FileGroupID = reader.ReadInt32();
            fgi.Name = reader.ReadExplicitEncodingString();
            fgi.Identity = reader.ReadExplicitEncodingString();
            fgi.RequestedState = (FileGroupState)reader.ReadInt32();
            fgi.ErrorKind = (FileGroupErrorKind)reader.ReadInt32();
            fgi.Error = reader.ReadNullString();

            // Each presence flag decides whether a value follows; the explicit null assignments
            // keep the three optional fields null when the flag is false.
            if (reader.ReadBoolean())
            {
                fgi.NeedsUpgrade = reader.ReadBoolean();
            }
            else
            {
                fgi.NeedsUpgrade = null;
            }

            if (reader.ReadBoolean())
            {
                fgi.StatCount = reader.ReadInt64();
            }
            else
            {
                fgi.StatCount = null;
            }

            if (reader.ReadBoolean())
            {
                fgi.StatSize = reader.ReadInt64();
            }
            else
            {
                fgi.StatSize = null;
            }

            // The properties block is read last, matching the write order.
            fgi.Properties = FileGroupProperties.Deserialize(reader);
            return fgi;
        }

        /// <summary>
        /// Implements the IComparable interface.
        /// </summary>
        /// <param name="other">The other instance to compare with.</param>
        /// <returns>The comparison result.</returns>
        public int CompareTo(FileGroupInfo other)
        {
            // Orders by the numeric ID, not by name; a null other throws.
            return this.FileGroupID.CompareTo(other.FileGroupID);
        }

        /// <summary>
        /// Returns the display name of this instance.
        /// </summary>
        /// <returns>The display name of this instance.</returns>
        public override string ToString()
        {
            // For example, ID 7 named "Archive" displays as "7 - Archive".
            return string.Format("{0} - {1}", this.FileGroupID, this.Name);
        }

        /// <summary>
        /// Gets the display string for the locations of this file group.
        /// </summary>
        /// <returns>The display string for the locations of this file group.</returns>
        public string GetFileLocationsDisplayString()
        {
            switch (this.Properties.Type)
            {
                // SQLite groups show only their database path.
                case Identifiers.FileBackendSQLite:
                    return Properties.DatabasePath.ToReadableDatabasePath();

                case Identifiers.FileBackendFirebird:
                    // Firebird groups show database, content and index paths on three lines when
                    // separate paths are used, otherwise only the database path.
                    if (this.Properties != null && this.Properties.UseSeparatePaths)
                    {
                        return Properties.DatabasePath.ToReadableDatabasePath() + Environment.NewLine +
                            Properties.ContentPath.ToReadableContentPath() + Environment.NewLine +
                            Properties.IndexPath.ToReadableIndexPath();
                    }

                    return Properties.DatabasePath.ToReadableDatabasePath();

                case Identifiers.FileBackendMicrosoftSQLServer:
                case Identifiers.FileBackendMicrosoftSQLServerLocalDB:
                    // SQL Server groups always show server and database names; the content and
                    // index lines are added only when set, each followed by its own newline, so
                    // the text ends with a newline when either is present.
                    return Properties.ServerName.ToReadableServerName() + Environment.NewLine +
                        Properties.DatabaseName.ToReadableDatabaseName() + Environment.NewLine +
                        (string.IsNullOrEmpty(Properties.ContentPath) ? string.Empty : Properties.ContentPath.ToReadableContentPath() + Environment.NewLine) +
                        (string.IsNullOrEmpty(Properties.IndexPath) ? string.Empty : Properties.IndexPath.ToReadableIndexPath() + Environment.NewLine);

                default:
                    // Unrecognised backend types produce an empty string rather than an error.
                    return string.Empty;
            }
        }
    }
}
