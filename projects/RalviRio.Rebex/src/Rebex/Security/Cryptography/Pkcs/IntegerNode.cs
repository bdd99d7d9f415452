/*
 * Holds an ASN.1 INTEGER as its content bytes. Values built from an int or a signed byte array are
 * converted through BigInt, plain byte arrays are copied as given, and decoding goes through the
 * DataNode buffer after a type check. ToInt32 reads the content back through BigInt. The static
 * Trim and Compare helpers work on raw byte arrays for callers that size or match integer bytes.
 */
using System;
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography.Pkcs
{
    /// <summary>
    /// Represents an ASN.1 INTEGER value.
    /// </summary>
    /// <exclude/>
    internal class IntegerNode : DataNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerNode"/> class.
        /// </summary>
        public IntegerNode()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerNode"/> class that will contain the specified integer.
        /// </summary>
        /// <param name="value">Value of the node.</param>
        public IntegerNode(int value) :
            base(Asn1Type.Integer, ToBytes(value))
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerNode"/> class that will contain the specified integer.
        /// </summary>
        /// <param name="data">Value of the node.</param>
        public IntegerNode(byte[] data) :
            base(Asn1Type.Integer, ToBytes(data))
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerNode"/> class that will contain the specified integer.
        /// </summary>
        /// <param name="data">Value of the node.</param>
        /// <param name="allowNegative">If set to <c>true</c>, encoding of the <paramref name="data"/> array will be performed as if it was a signed big integer.</param>
        public IntegerNode(byte[] data, bool allowNegative) : this(new BigInt(data, allowNegative).ToArray(true))
        {
        }

        private static byte[] ToBytes(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // The copy keeps the node independent of later changes to the caller's array.
            return (byte[])data.Clone();
        }

        private static byte[] ToBytes(int value)
        {
            return new BigInt(value).ToArray(true);
        }

        /// <summary>
        /// Begins a node.
        /// </summary>
        /// <param name="type">The ASN.1 universal type of the node.</param>
        /// <param name="constructed">true if the node is a constructed node; otherwise false.</param>
        /// <param name="position">The position of the node in the encoded stream.</param>
        public override void Begin(Asn1Type type, bool constructed, int position)
        {
            // The expected type is checked before base.Begin records the type and opens the
            // buffer.
            Asn1Decoder.CheckType(Asn1Type.Integer, type, constructed);
            base.Begin(type, constructed, position);
        }

        /// <summary>
        /// Returns the value of this node as an integer.
        /// </summary>
        /// <returns>The integer value.</returns>
        public int ToInt32()
        {
            return new BigInt(Value, true).ToInt32();
        }

        /// <summary>
        /// Parses the buffer and creates an instance of the <see cref="IntegerNode"/> class.
        /// </summary>
        public static IntegerNode Parse(byte[] buffer)
        {
            IntegerNode result = new IntegerNode();
            // Decodes the whole buffer, from offset 0 for its full length, into the fresh node.
            Asn1Decoder.Decode(result, buffer, 0, buffer.Length);
            return result;
        }

        /// <summary>
        /// Removes prepended zeros from the array and creates a new array containing the result.
        /// </summary>
        public static byte[] Trim(byte[] source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // Finds the first nonzero byte and copies from there to the end; for example, {00, 00,
            // 05, 07} gives {05, 07}.
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] != 0)
                {
                    int targetLength = Math.Max(1, source.Length - i);
                    byte[] target = new byte[targetLength];
                    Array.Copy(source, i, target, 0, targetLength);
                    return target;
                }
            }
            // An empty or all-zero input yields a single zero byte, the shortest form of zero.
            return new byte[1];
        }

        /// <summary>
        /// Removes prepended zeros from the array and, if necessary, pads it with leading zeros so that it is the desired size.
        /// </summary>
        /// <param name="source">The source array.</param>
        /// <param name="minLength">Minimum length of the result.</param>
        /// <param name="maxLength">Maximum length of the result.</param>
        /// <returns>Array containing the result.</returns>
        public static byte[] Trim(byte[] source, int minLength, int maxLength)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // Strips leading zeros and then left-pads with zeros to at least minLength. For
            // example, {00, 12, 34} with minLength 4 and maxLength 8 has two significant bytes and
            // gives {00, 00, 12, 34}.
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] != 0)
                {
                    int length = Math.Max(1, source.Length - i);
                    // Significant bytes beyond minLength widen the result up to maxLength; more
                    // than maxLength raises the exception, for example 9 significant bytes with
                    // maxLength 8.
                    if (length > minLength)
                    {
                        if (length > maxLength)
                        {
                            throw new CryptographicException(string.Format("The integer does not fit into the specified number of bytes ({0}, {1}).", length, maxLength));
                        }
                        minLength = length;
                    }
                    byte[] target = new byte[minLength];
                    // Bytes are copied to the right end, so the padding zeros lead.
                    Array.Copy(source, i, target, minLength - length, length);
                    return target;
                }
            }
            // An empty or all-zero input gives minLength zero bytes, which is an empty array when
            // minLength is 0.
            return new byte[minLength];
        }

        /// <summary>
        /// Compares two byte arrays.
        /// </summary>
        public static bool Compare(byte[] a, byte[] b)
        {
            // Two null arrays also compare as unequal.
            if (a == null || b == null)
            {
                return false;
            }
            if (a.Length != b.Length)
            {
                return false;
            }
            // Arrays of equal length match only when every byte at the same index matches.
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

    }
}
