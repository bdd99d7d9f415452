/*
 * Describes one catalogued file with an optional size and timestamp, and serializes it as a tagged
 * binary record that ReadFrom reads back field by field in the same order.
 */
using System;
using System.IO;
using Wire;

namespace FileCatalog {
    public class FileEntry {
        private string _name;
        private string _folder;
        private long? _size;
        private DateTime? _lastWriteUtc;
        private string _fullPath;
        private object _tag;

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public string Folder {
            get { return _folder; }
            set { _folder = value; }
        }

        public long? Size {
            get { return _size; }
            set { _size = value; }
        }

        public DateTime? LastWriteUtc {
            get { return _lastWriteUtc; }
            set { _lastWriteUtc = value; }
        }

        public string FullPath {
            get { return _fullPath; }
            set { _fullPath = value; }
        }

        public object Tag {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// Folder and Tag are left null here.
        /// </summary>
        public static FileEntry FromFile(FileInfo file) {
            return new FileEntry {
                Name = file.Name,
                Size = file.Length,
                LastWriteUtc = file.LastWriteTimeUtc,
                FullPath = file.FullName
            };
        }

        /// <summary>
        /// Each nullable field is written as a presence flag followed by the value only when the
        /// flag is true, so a null size takes one byte instead of nine.
        /// </summary>
        internal void WriteTo(BinaryWriter writer) {
            RalviRioIO.WriteTag(writer, string.Intern("VdirFile:2"));
            RalviRioIO.WriteString(writer, _name);
            RalviRioIO.WriteString(writer, _folder);
            writer.Write(_size.HasValue);
            if (_size.HasValue) {
                writer.Write(_size.Value);
            }
            writer.Write(_lastWriteUtc.HasValue);
            if (_lastWriteUtc.HasValue) {
                // ToBinary keeps the DateTime Kind, so FromBinary restores a UTC time as UTC.
                writer.Write(_lastWriteUtc.Value.ToBinary());
            }
            RalviRioIO.WriteString(writer, _fullPath);
        }

        internal void ReadFrom(BinaryReader reader) {
            // Fields must be read in exactly the order WriteTo wrote them, since a change in one
            // shifts every later field.
            RalviRioIO.ExpectTag(reader, string.Intern("VdirFile:2"));
            _name = RalviRioIO.ReadString(reader);
            _folder = RalviRioIO.ReadString(reader);
            if (reader.ReadBoolean()) {
                _size = reader.ReadInt64();
            }
            else {
                _size = null;
            }
            if (reader.ReadBoolean()) {
                _lastWriteUtc = DateTime.FromBinary(reader.ReadInt64());
            }
            else {
                _lastWriteUtc = null;
            }
            _fullPath = RalviRioIO.ReadString(reader);
            // Tag is never serialized, so it is reset here rather than kept from an earlier use of
            // this instance.
            _tag = null;
        }
    }
}
