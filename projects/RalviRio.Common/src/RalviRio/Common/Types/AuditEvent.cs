/*
 * Holds one audit record, made of timestamp, event type, user, outcome and a properties string, as
 * read-only values, and writes or reads it in binary form after a type tag.
 */
using System;
using System.IO;
using RalviRio.Common.IO;

#pragma warning disable 1591

namespace RalviRio.Common.Types
{
    public sealed class AuditEvent
    {
        #region Instance Fields
        private DateTime timestamp;
        private string eventType;
        private string userName;
        private bool success;
        private string properties;
        #endregion

        #region Public Instance Constructors

        /// <summary>
        /// No argument is checked; the strings may be null, and Write and Read use the nullable
        /// string helpers for each of them.
        /// </summary>
        public AuditEvent( DateTime timestamp, string eventType, string userName, bool success, string properties )
        {
            this.timestamp = timestamp;
            this.eventType = eventType;
            this.userName  = userName;
            this.success   = success;
            this.properties = properties;
        }
        #endregion

        #region Public Instance Properties

        public DateTime Timestamp
        {
            get { return timestamp; }
        }

        public string EventType
        {
            get { return eventType; }
        }

        public string UserName
        {
            get { return userName; }
        }

        public bool Success
        {
            get { return success; }
        }

        public string Properties
        {
            get { return properties; }
        }
        #endregion

        #region Public Instance Methods

        public void Write( BinaryWriter writer )
        {
            // The tag comes first so that Read can verify it before reading any field.
            BinaryTypeTag.Write( writer, "AuditEvent" );
            writer.WriteDateTime( timestamp );
            writer.WriteNullableString( eventType );
            writer.WriteNullableString( userName );
            writer.Write( success );
            writer.WriteNullableString( properties );
        }

        /// <summary>
        /// Fields are read in exactly the order Write emits them; changing only one of the two
        /// methods makes stored events unreadable.
        /// </summary>
        public static AuditEvent Read( BinaryReader reader )
        {
            BinaryTypeTag.Verify( reader, "AuditEvent" );
            DateTime timestamp = reader.ReadDateTime();
            string eventType = reader.ReadNullableString();
            string userName = reader.ReadNullableString();
            // The outcome is the one field read without a helper, as the single-byte boolean that
            // BinaryWriter.Write(bool) produces.
            bool   success = reader.ReadBoolean();
            string properties = reader.ReadNullableString();

            return new AuditEvent( timestamp, eventType, userName, success, properties );
        }
        #endregion
    }
}
