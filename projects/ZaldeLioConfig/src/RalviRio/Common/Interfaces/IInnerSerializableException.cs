/*
 * Writes and reads an exception's inner data through a binary writer and reader.
 */
using System.IO;

namespace RalviRio.Common.Interfaces
{
    internal interface IInnerSerializableException
    {
        void SerializeInner(BinaryWriter writer);
        void DeserializeInner(BinaryReader reader);
    }
}
