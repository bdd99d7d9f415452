/*
 * Records a named byte range, given as an offset and a length, and writes it to a binary stream as
 * a tagged record.
 */
using System.IO;
using Wire;
using App.Ranges;

namespace RalviRio {
    public class ArchiveEntry {
        private string _name;
        private long _offset;
        private long _length;

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public long Offset {
            get { return _offset; }
            set { _offset = value; }
        }

        public long Length {
            get { return _length; }
            set { _length = value; }
        }

        public void WriteTo(BinaryWriter writer) {
            RalviRioIO.WriteTag(writer, string.Intern("MgntDomain:1"));
            BinaryIO.WriteString(writer, _name);
            writer.Write(_offset);
            writer.Write(_length);
        }

        /// <summary>
        /// Reads the fields in the order WriteTo wrote them: the tag, then the name, then two Int64
        /// values for offset and length.
        /// </summary>
        public static ArchiveEntry ReadFrom(BinaryReader reader) {
            RalviRioIO.ExpectTag(reader, string.Intern("MgntDomain:1"));
            return new ArchiveEntry {
                _name = BinaryStrings.ReadString(reader),
                _offset = reader.ReadInt64(),
                _length = reader.ReadInt64()
            };
        }
    }
}
