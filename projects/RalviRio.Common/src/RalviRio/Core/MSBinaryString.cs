/*
 * Holds bytes compared by content and written as lowercase hexadecimal that the string constructor
 * reads back. A default value has no array; Length, ToByteArray, ToString, Equals and GetHashCode
 * all treat it as empty.
 */
using System;
using System.Text;

namespace RalviRio.Core
{
	/// <summary>
	/// An immutable string of bytes (session IDs, tokens, hashes); its text form is hexadecimal.
	/// </summary>
	[Serializable]
	public struct MSBinaryString : IEquatable<MSBinaryString>
	{
		public static readonly MSBinaryString Empty = new MSBinaryString(new byte[0]);

		private readonly byte[] _data;

		public MSBinaryString(byte[] data)
		{
			// Copying keeps later changes to the caller's array out of this value; null becomes
			// empty.
			_data = data == null ? new byte[0] : (byte[])data.Clone();
		}

		/// <summary>
		/// Reads the hexadecimal text form written by ToString.
		/// </summary>
		public MSBinaryString(string hex)
		{
			if (hex == null)
				throw new ArgumentNullException(nameof(hex));
			if (hex.Length % 2 != 0)
				throw new FormatException("The binary string has an odd number of hexadecimal digits.");
			_data = new byte[hex.Length / 2];
			for (int i = 0; i < _data.Length; i++)
				_data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
		}

		public int Length
		{
			get { return _data == null ? 0 : _data.Length; }
		}

		public byte[] ToByteArray()
		{
			return _data == null ? new byte[0] : (byte[])_data.Clone();
		}

		public override string ToString()
		{
			var sb = new StringBuilder(Length * 2);
			if (_data != null)
			{
				foreach (byte b in _data)
					sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}

		public bool Equals(MSBinaryString other)
		{
			// Comparing lengths first keeps the loop inside both arrays and makes a default value
			// equal Empty.
			if (Length != other.Length)
				return false;
			for (int i = 0; i < Length; i++)
			{
				if (_data[i] != other._data[i])
					return false;
			}
			return true;
		}

		public override bool Equals(object obj)
		{
			return obj is MSBinaryString && Equals((MSBinaryString)obj);
		}

		public override int GetHashCode()
		{
			// For bytes {1, 2}: 17*31+1 = 528, then 528*31+2 = 16370.
			int hash = 17;
			if (_data != null)
			{
				foreach (byte b in _data)
					hash = hash * 31 + b;
			}
			return hash;
		}

		public static bool operator ==(MSBinaryString a, MSBinaryString b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(MSBinaryString a, MSBinaryString b)
		{
			return !a.Equals(b);
		}
	}
}
