/*
 * Writes and reads the arguments, results and errors of the session operations on both ends (the server's
 * ApiDispatcher and ApiServiceAdapter, the client's SessionContext). Strings go through SerializationHelper and errors through ServerException, as
 * the other dispatchers write them; numbers, enums, dates, Guids and nullable values are written as such;
 * arrays as a length and their items; binary strings through BinaryStringWriter; a type with
 * Serialize(BinaryWriter) and a static Deserialize(BinaryReader) through those; any other type as
 * JSON text. Each reference value is preceded by a flag telling whether it is present.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using RalviRio.Core;

/// <summary>
/// Writing and reading both pick the encoding from the declared type and not from what the bytes
/// hold. Each Read&lt;T&gt; must therefore use the same T as the Write&lt;T&gt; on the other end,
/// or the stream goes out of step.
/// </summary>
internal static class ApiSerializer
{
    /// <summary>
    /// This is the limit handed to MSReadBinaryString when a binary string is read back.
    /// </summary>
    private const int MaxBinaryStringLength = 1024 * 1024;

    public static void Write<T>(BinaryWriter writer, T value)
    {
        // typeof(T) is used instead of value.GetType(), so the static type chooses the branch.
        // This also lets a null reference be written, since no object is needed to find the type.
        WriteValue(writer, typeof(T), value);
    }

    public static T Read<T>(BinaryReader reader)
    {
        // The cast cannot meet a null for a plain struct T, because ReadValue only returns null
        // after a presence flag, and plain structs carry none.
        return (T)ReadValue(reader, typeof(T));
    }

    /// <summary>
    /// Writes the error flag and the error.
    /// </summary>
    public static void WriteError(BinaryWriter writer, Exception ex)
    {
        // ThrowIfError reads this boolean first, so the serialized exception must follow it
        // directly.
        writer.Write(true);
        ServerException.Serialize(writer, ex);
    }

    /// <summary>
    /// Reads the error flag, and when it is set throws the error it carries.
    /// </summary>
    public static void ThrowIfError(BinaryReader reader)
    {
        // This must be called before Read<T> of the result, because the flag comes ahead of any
        // payload.
        if (reader.ReadBoolean())
        {
            throw ServerException.Deserialize(reader);
        }
    }

    private static void WriteValue(BinaryWriter writer, Type type, object value)
    {
        // Strings are handled before the presence-flag step, so they carry no flag of their own
        // here. SerializationHelper decides how null is written.
        if (type == typeof(string))
        {
            SerializationHelper.WriteString(writer, (string)value);
            return;
        }

        Type underlying = Nullable.GetUnderlyingType(type);
        // This is true for classes, arrays and Nullable<T>, and false for plain structs. For
        // example, int? 5 writes true and then the four bytes of 5, a null int? writes one false
        // byte, and a plain int writes no flag.
        if (!type.IsValueType || underlying != null)
        {
            writer.Write(value != null);
            if (value == null)
            {
                return;
            }
            if (underlying != null)
            {
                // A boxed Nullable<T> is already the bare underlying value, so switching type lets
                // the branches below cast it directly.
                type = underlying;
            }
        }

        if (type.IsEnum)
        {
            // Every enum is widened to 8 bytes whatever its underlying type. Enum.ToObject
            // reverses this on the reading side.
            writer.Write(Convert.ToInt64(value));
        }
        else if (type == typeof(bool))
        {
            writer.Write((bool)value);
        }
        else if (type == typeof(char))
        {
            writer.Write((char)value);
        }
        else if (type == typeof(byte))
        {
            writer.Write((byte)value);
        }
        else if (type == typeof(int))
        {
            writer.Write((int)value);
        }
        else if (type == typeof(long))
        {
            writer.Write((long)value);
        }
        else if (type == typeof(double))
        {
            writer.Write((double)value);
        }
        else if (type == typeof(DateTime))
        {
            // ToBinary keeps the DateTime's Kind, which DateTime.FromBinary restores when reading.
            writer.Write(((DateTime)value).ToBinary());
        }
        else if (type == typeof(TimeSpan))
        {
            writer.Write(((TimeSpan)value).Ticks);
        }
        else if (type == typeof(Guid))
        {
            // Always 16 bytes, which is exactly what ReadBytes(16) expects.
            writer.Write(((Guid)value).ToByteArray());
        }
        else if (type == typeof(byte[]))
        {
            byte[] bytes = (byte[])value;
            // byte[] has already passed the presence flag, so null and empty differ on the wire.
            // Null is a single false byte, while an empty array is true followed by the length 0.
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
        else if (type == typeof(MSBinaryString))
        {
            BinaryStringWriter.MSWriteBinaryString(writer, (MSBinaryString)value);
        }
        else if (type.IsArray)
        {
            Array array = (Array)value;
            writer.Write(array.Length);
            foreach (object item in array)
            {
                // Each item goes through the element type's rules, so items of a reference element
                // type get their own flags. For example, int[] {1, 2} writes true, 2, 1, 2.
                WriteValue(writer, type.GetElementType(), item);
            }
        }
        else if (GetSerialize(type) != null && GetDeserialize(type) != null)
        {
            GetSerialize(type).Invoke(value, new object[] { writer });
        }
        else
        {
            // The JSON goes through BinaryWriter.Write(string), which is length-prefixed. This
            // matches reader.ReadString below, not SerializationHelper.
            writer.Write(JsonConvert.SerializeObject(value, type, null));
        }
    }

    private static object ReadValue(BinaryReader reader, Type type)
    {
        if (type == typeof(string))
        {
            return SerializationHelper.ReadString(reader);
        }

        Type underlying = Nullable.GetUnderlyingType(type);
        if (!type.IsValueType || underlying != null)
        {
            if (!reader.ReadBoolean())
            {
                return null;
            }
            if (underlying != null)
            {
                type = underlying;
            }
        }

        if (type.IsEnum)
        {
            return Enum.ToObject(type, reader.ReadInt64());
        }
        if (type == typeof(bool))
        {
            return reader.ReadBoolean();
        }
        if (type == typeof(char))
        {
            return reader.ReadChar();
        }
        if (type == typeof(byte))
        {
            return reader.ReadByte();
        }
        if (type == typeof(int))
        {
            return reader.ReadInt32();
        }
        if (type == typeof(long))
        {
            return reader.ReadInt64();
        }
        if (type == typeof(double))
        {
            return reader.ReadDouble();
        }
        if (type == typeof(DateTime))
        {
            return DateTime.FromBinary(reader.ReadInt64());
        }
        if (type == typeof(TimeSpan))
        {
            return new TimeSpan(reader.ReadInt64());
        }
        if (type == typeof(Guid))
        {
            return new Guid(reader.ReadBytes(16));
        }
        if (type == typeof(byte[]))
        {
            // The length prefix is read first, and ReadBytes returns fewer bytes if the stream
            // ends early.
            return reader.ReadBytes(reader.ReadInt32());
        }
        if (type == typeof(MSBinaryString))
        {
            return BinaryStringReader.MSReadBinaryString(reader, MaxBinaryStringLength);
        }
        if (type.IsArray)
        {
            // The array is sized from the prefix before its items are read, each by the element
            // type's rules.
            Array array = Array.CreateInstance(type.GetElementType(), reader.ReadInt32());
            for (int i = 0; i < array.Length; i++)
            {
                array.SetValue(ReadValue(reader, type.GetElementType()), i);
            }
            return array;
        }
        if (GetSerialize(type) != null && GetDeserialize(type) != null)
        {
            // A null target is passed because Deserialize is static.
            return GetDeserialize(type).Invoke(null, new object[] { reader });
        }
        return JsonConvert.DeserializeObject(reader.ReadString(), type);
    }

    private static MethodInfo GetSerialize(Type type)
    {
        // Only a public instance method whose single parameter is exactly BinaryWriter matches.
        return type.GetMethod("Serialize", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(BinaryWriter) }, null);
    }

    private static MethodInfo GetDeserialize(Type type)
    {
        MethodInfo method = type.GetMethod("Deserialize", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(BinaryReader) }, null);
        // The return type must be assignable to the type, so a Deserialize that returns object is
        // not accepted.
        return (method != null && type.IsAssignableFrom(method.ReturnType)) ? method : null;
    }
}
