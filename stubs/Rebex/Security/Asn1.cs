// Stands in for the ASN.1 base of the Rebex security library (Rebex.Security.Cryptography.Pkcs: IAsn1Node,
// IAsn1NodeRaw, Asn1Type, Asn1Decoder, Asn1Encoder, ObjectIdentifier, OidNode, DssSigValue) under which the
// in-tree ASN.1 nodes (DataNode, IntegerNode, BitStringNode, …) decode and encode DER. Definite lengths only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Rebex.Security.Cryptography.Pkcs
{
	internal enum Asn1Type
	{
		Boolean = 1,
		Integer = 2,
		BitString = 3,
		OctetString = 4,
		Null = 5,
		ObjectIdentifier = 6,
		Utf8String = 12,
		Sequence = 16,
		Set = 17,
		PrintableString = 19,
		T61String = 20,
		IA5String = 22,
		UtcTime = 23,
		GeneralizedTime = 24,
		BmpString = 30,
		/// <summary>Any context-specific (tagged) element.</summary>
		Tagged = 0x100,
		/// <summary>Any of the string types (for CheckType).</summary>
		AnyString = 0x101,
	}

	/// <summary>
	/// A node the decoder fills: Begin with the element's type, then CreateNode for each child of a constructed
	/// element (position is the child's index) or GrowNode with the content of a primitive one, then Finish.
	/// </summary>
	internal interface IAsn1Node
	{
		void Begin(Asn1Type type, bool constructed, int position);
		IAsn1Node CreateNode(Asn1Type type, bool constructed, int position);
		void GrowNode(byte[] buffer, int offset, int count);
		void Finish();
		void Save(Asn1Encoder output);
	}

	/// <summary>A node that takes its element whole (identifier, length and content) through GrowNode.</summary>
	internal interface IAsn1NodeRaw : IAsn1Node
	{
	}

	internal static class Asn1Decoder
	{
		public static void Decode(IAsn1Node node, byte[] data)
		{
			Decode(node, data, 0, data.Length);
		}

		public static void Decode(IAsn1Node node, byte[] buffer, int offset, int count)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			int pos = offset;
			Element(node, buffer, ref pos, offset + count, 0);
			if (pos != offset + count)
				throw new CryptographicException("Unexpected data after the ASN.1 value.");
		}

		public static void CheckType(Asn1Type expected, Asn1Type actual, bool constructed)
		{
			bool ok;
			switch (expected)
			{
				case Asn1Type.AnyString:
					ok = actual == Asn1Type.Utf8String || actual == Asn1Type.PrintableString || actual == Asn1Type.T61String || actual == Asn1Type.IA5String || actual == Asn1Type.BmpString;
					break;
				case Asn1Type.Sequence:
				case Asn1Type.Set:
					ok = actual == expected && constructed;
					break;
				default:
					ok = actual == expected;
					break;
			}
			if (!ok)
				throw new CryptographicException(string.Format(CultureInfo.InvariantCulture, "Unexpected ASN.1 type {0}; {1} was expected.", actual, expected));
		}

		private static void Header(byte[] buffer, ref int pos, int end, out Asn1Type type, out bool constructed, out int length)
		{
			if (pos >= end)
				throw new CryptographicException("Unexpected end of ASN.1 data.");
			byte tag = buffer[pos++];
			constructed = (tag & 0x20) != 0;
			int number = tag & 0x1F;
			if (number == 0x1F)
			{
				number = 0;
				byte b;
				do
				{
					if (pos >= end)
						throw new CryptographicException("Unexpected end of ASN.1 data.");
					b = buffer[pos++];
					number = (number << 7) | (b & 0x7F);
				}
				while ((b & 0x80) != 0);
			}
			type = (tag & 0xC0) == 0 ? (Asn1Type)number : Asn1Type.Tagged;
			if (pos >= end)
				throw new CryptographicException("Unexpected end of ASN.1 data.");
			int first = buffer[pos++];
			if (first < 0x80)
			{
				length = first;
			}
			else
			{
				int bytes = first & 0x7F;
				if (bytes == 0 || bytes > 4)
					throw new CryptographicException("Unsupported ASN.1 length.");
				length = 0;
				for (int i = 0; i < bytes; i++)
				{
					if (pos >= end)
						throw new CryptographicException("Unexpected end of ASN.1 data.");
					length = (length << 8) | buffer[pos++];
				}
			}
			if (length < 0 || length > end - pos)
				throw new CryptographicException("ASN.1 length exceeds the data.");
		}

		private static void Element(IAsn1Node node, byte[] buffer, ref int pos, int end, int position)
		{
			int start = pos;
			Asn1Type type;
			bool constructed;
			int length;
			Header(buffer, ref pos, end, out type, out constructed, out length);
			int contentEnd = pos + length;
			node.Begin(type, constructed, position);
			if (node is IAsn1NodeRaw)
			{
				node.GrowNode(buffer, start, contentEnd - start);
			}
			else if (constructed)
			{
				int index = 0;
				while (pos < contentEnd)
				{
					int peek = pos;
					Asn1Type childType;
					bool childConstructed;
					int childLength;
					Header(buffer, ref peek, contentEnd, out childType, out childConstructed, out childLength);
					IAsn1Node child = node.CreateNode(childType, childConstructed, index);
					if (child == null)
						throw new CryptographicException("Unexpected ASN.1 element.");
					Element(child, buffer, ref pos, contentEnd, index);
					index++;
				}
			}
			else
			{
				node.GrowNode(buffer, pos, length);
			}
			pos = contentEnd;
			node.Finish();
		}
	}

	internal class Asn1Encoder
	{
		private readonly MemoryStream _output = new MemoryStream();

		public static byte[] Encode(IAsn1Node node)
		{
			Asn1Encoder encoder = new Asn1Encoder();
			node.Save(encoder);
			return encoder._output.ToArray();
		}

		private void WriteLength(int length)
		{
			if (length < 0x80)
			{
				_output.WriteByte((byte)length);
				return;
			}
			List<byte> bytes = new List<byte>();
			while (length > 0)
			{
				bytes.Insert(0, (byte)length);
				length >>= 8;
			}
			_output.WriteByte((byte)(0x80 | bytes.Count));
			_output.Write(bytes.ToArray(), 0, bytes.Count);
		}

		public void WriteDataNode(Asn1Type type, byte[] value)
		{
			_output.WriteByte((byte)type);
			WriteLength(value.Length);
			_output.Write(value, 0, value.Length);
		}

		public void WriteSequence(params IAsn1Node[] nodes)
		{
			MemoryStream content = new MemoryStream();
			foreach (IAsn1Node node in nodes)
			{
				byte[] encoded = Encode(node);
				content.Write(encoded, 0, encoded.Length);
			}
			_output.WriteByte(0x30);
			WriteLength((int)content.Length);
			content.WriteTo(_output);
		}

		/// <summary>Writes the inner node with its identifier replaced by the context-specific tag.</summary>
		public void WriteImplicit(int tag, IAsn1Node inner)
		{
			byte[] encoded = Encode(inner);
			if (encoded.Length == 0)
				return;
			encoded[0] = (byte)((encoded[0] & 0x20) | 0x80 | (tag & 0x1F));
			_output.Write(encoded, 0, encoded.Length);
		}

		public void WriteRawData(byte[] data)
		{
			_output.Write(data, 0, data.Length);
		}
	}

	/// <summary>An object identifier in dotted form.</summary>
	internal class ObjectIdentifier
	{
		public ObjectIdentifier(string value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			Value = value;
		}

		public string Value { get; private set; }

		internal byte[] ToBytes()
		{
			string[] parts = Value.Split('.');
			if (parts.Length < 2)
				throw new CryptographicException("Invalid object identifier.");
			List<byte> bytes = new List<byte>();
			List<long> arcs = new List<long>();
			arcs.Add(long.Parse(parts[0], CultureInfo.InvariantCulture) * 40 + long.Parse(parts[1], CultureInfo.InvariantCulture));
			for (int i = 2; i < parts.Length; i++)
				arcs.Add(long.Parse(parts[i], CultureInfo.InvariantCulture));
			foreach (long arc in arcs)
			{
				List<byte> chunk = new List<byte>();
				long v = arc;
				chunk.Insert(0, (byte)(v & 0x7F));
				v >>= 7;
				while (v > 0)
				{
					chunk.Insert(0, (byte)(0x80 | (v & 0x7F)));
					v >>= 7;
				}
				bytes.AddRange(chunk);
			}
			return bytes.ToArray();
		}

		internal static ObjectIdentifier FromBytes(byte[] data)
		{
			StringBuilder sb = new StringBuilder();
			long v = 0;
			bool first = true;
			foreach (byte b in data)
			{
				v = (v << 7) | (uint)(b & 0x7F);
				if ((b & 0x80) != 0)
					continue;
				if (first)
				{
					long top = Math.Min(v / 40, 2);
					sb.Append(top.ToString(CultureInfo.InvariantCulture)).Append('.').Append((v - top * 40).ToString(CultureInfo.InvariantCulture));
					first = false;
				}
				else
				{
					sb.Append('.').Append(v.ToString(CultureInfo.InvariantCulture));
				}
				v = 0;
			}
			return new ObjectIdentifier(sb.ToString());
		}

		public override string ToString()
		{
			return Value;
		}
	}

	/// <summary>An OBJECT IDENTIFIER element.</summary>
	internal class OidNode : DataNode
	{
		public OidNode()
		{
		}

		public OidNode(string oid) : base(Asn1Type.ObjectIdentifier, new ObjectIdentifier(oid).ToBytes())
		{
		}

		public ObjectIdentifier Oid { get { return ObjectIdentifier.FromBytes(Value); } }

		public override void Begin(Asn1Type type, bool constructed, int position)
		{
			Asn1Decoder.CheckType(Asn1Type.ObjectIdentifier, type, constructed);
			base.Begin(type, constructed, position);
		}
	}

	/// <summary>A DSA signature: SEQUENCE { r INTEGER, s INTEGER }.</summary>
	internal class DssSigValue : IAsn1Node
	{
		private IntegerNode _r;
		private IntegerNode _s;

		public DssSigValue()
		{
		}

		/// <summary>Takes the raw signature: r and s of equal length one after the other.</summary>
		public DssSigValue(byte[] signature)
		{
			int half = signature.Length / 2;
			byte[] r = new byte[half];
			byte[] s = new byte[signature.Length - half];
			Array.Copy(signature, 0, r, 0, half);
			Array.Copy(signature, half, s, 0, s.Length);
			_r = new IntegerNode(r);
			_s = new IntegerNode(s);
		}

		/// <summary>Gives the raw signature (r and s, each 20 bytes).</summary>
		public byte[] GetSignature()
		{
			byte[] r = Fixed(_r.Value, 20);
			byte[] s = Fixed(_s.Value, 20);
			byte[] result = new byte[r.Length + s.Length];
			r.CopyTo(result, 0);
			s.CopyTo(result, r.Length);
			return result;
		}

		private static byte[] Fixed(byte[] value, int size)
		{
			int skip = 0;
			while (value.Length - skip > size && value[skip] == 0)
				skip++;
			int length = value.Length - skip;
			byte[] result = new byte[Math.Max(size, length)];
			Array.Copy(value, skip, result, result.Length - length, length);
			return result;
		}

		void IAsn1Node.Begin(Asn1Type type, bool constructed, int position)
		{
			Asn1Decoder.CheckType(Asn1Type.Sequence, type, constructed);
		}

		IAsn1Node IAsn1Node.CreateNode(Asn1Type type, bool constructed, int position)
		{
			switch (position)
			{
				case 0:
					return _r = new IntegerNode();
				case 1:
					return _s = new IntegerNode();
				default:
					return null;
			}
		}

		void IAsn1Node.GrowNode(byte[] buffer, int offset, int count)
		{
		}

		void IAsn1Node.Finish()
		{
			if (_r == null || _s == null)
				throw new CryptographicException("Invalid DSS signature.");
		}

		void IAsn1Node.Save(Asn1Encoder output)
		{
			output.WriteSequence(_r, _s);
		}
	}
}

namespace Rebex.Security.Cryptography
{
	/// <summary>A big integer as the ASN.1 nodes keep it (big-endian bytes), done by System.Numerics.BigInteger.</summary>
	internal class BigInt
	{
		private readonly System.Numerics.BigInteger _value;

		public BigInt(int value)
		{
			_value = value;
		}

		/// <summary>From big-endian bytes; two's complement when allowNegative, else unsigned.</summary>
		public BigInt(byte[] data, bool allowNegative)
		{
			byte[] little = new byte[data.Length + 1];
			for (int i = 0; i < data.Length; i++)
				little[i] = data[data.Length - 1 - i];
			if (allowNegative && data.Length > 0 && (data[0] & 0x80) != 0)
				little[data.Length] = 0xFF;
			_value = new System.Numerics.BigInteger(little);
		}

		/// <summary>Big-endian bytes: minimal two's complement when signed, else unsigned without a sign byte.</summary>
		public byte[] ToArray(bool signed)
		{
			byte[] little = _value.ToByteArray();
			int length = little.Length;
			if (!signed && length > 1 && little[length - 1] == 0)
				length--;
			byte[] big = new byte[length];
			for (int i = 0; i < length; i++)
				big[i] = little[length - 1 - i];
			return big;
		}

		public int ToInt32()
		{
			return (int)_value;
		}
	}
}
