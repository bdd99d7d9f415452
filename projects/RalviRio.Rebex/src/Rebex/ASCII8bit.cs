/*
 * Converts between text and bytes at exactly one byte per character: encoding keeps each
 * character's low eight bits, and decoding widens each byte to the character with the same code.
 * Callers share one cached instance through Instance. Because the width is fixed, every count and
 * maximum-count method simply returns the count it was given. Bytes always survive a decode then
 * encode round trip, but characters above U+00FF do not.
 */
using System;
using System.Text;

namespace Rebex
{
	/// <summary>
	/// Represents 7/8-bit text encoding.
	/// </summary>
	internal class ASCII8bit : System.Text.Encoding
	{
		/// <summary>
		/// Private, so Instance is the only place a new object is made.
		/// </summary>
		private ASCII8bit()
		{
		}

		/// <summary>
		/// Holds the shared instance once Instance has first been read; null until then.
		/// </summary>
		private static System.Text.Encoding _instance;

		/// <summary>
		/// Gets an encoding for the 7/8-bit format.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Text.Encoding"></see> object that represents
		/// an encoding for the 8-bit format.
		/// </returns>
		public static System.Text.Encoding Instance
		{
			get
			{
				// The object is created on the first read, and every later read returns that same
				// object.
				if (_instance == null)
				{
					_instance = new ASCII8bit();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Encodes a set of characters from the specified character array into
		/// the specified byte array.
		/// </summary>
		/// <param name="chars">The character array containing the
		/// set of characters to encode.</param>
		/// <param name="charIndex">The index of the first character to encode.</param>
		/// <param name="charCount">The number of characters to encode.</param>
		/// <param name="bytes">The byte array to contain the resulting
		/// sequence of bytes.</param>
		/// <param name="byteIndex">The index at which to start writing
		/// the resulting sequence of bytes.</param>
		/// <returns>
		/// The actual number of bytes written into <paramref name="bytes"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="chars"/> is <b>null</b>.
		/// <br/>-or-<br/>
		/// <paramref name="bytes"/> is <b>null</b>.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="charIndex"/> is less than zero.
		/// </exception>
		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			if (chars == null)
			{
				throw new ArgumentNullException("chars");
			}
			if (bytes == null)
			{
				throw new ArgumentNullException("bytes");
			}

			// An index equal to chars.Length passes this check, so a zero-length request starting
			// at the end of the array is accepted.
			if (charIndex > chars.Length)
			{
				throw new InvalidOperationException("Input offset is outside the bounds of an array.");
			}
			if (charIndex < 0)
			{
				throw new ArgumentOutOfRangeException("Input offset is outside the bounds of an array.");
			}
			// The requested range must lie wholly inside chars. For example, charIndex 3 with
			// charCount 5 needs at least 8 characters.
			if (charCount < 0 || (charIndex + charCount > chars.Length))
			{
				throw new ArgumentException("Count is outside the bounds of an array.", "charCount");
			}

			if (byteIndex < 0)
			{
				throw new InvalidOperationException("Output offset is outside the bounds of an array.");
			}
			if (byteIndex > bytes.Length)
			{
				throw new InvalidOperationException("Output offset is outside the bounds of an array.");
			}
			// Each character takes one byte, so charCount bytes must fit from byteIndex onward.
			// For example, 4 characters at byteIndex 6 need an array of at least 10 bytes.
			if (byteIndex + charCount > bytes.Length)
			{
				throw new InvalidOperationException("Output array is too small.");
			}

			for (int i = 0; i < charCount; i++)
			{
				// In the default unchecked context the cast keeps only the low eight bits. For
				// example, U+00E9 is written as 0xE9, and U+0141 is written as 0x41.
				bytes[byteIndex + i] = (byte) chars[charIndex + i];
			}

			// One byte is written per character, so the count written equals charCount; a zero
			// count writes nothing and returns 0.
			return charCount;
		}

		/// <summary>
		/// Decodes a sequence of bytes from the specified
		/// byte array into the specified character array.
		/// </summary>
		/// <param name="bytes">The byte array containing the
		/// sequence of bytes to decode.</param>
		/// <param name="byteIndex">The index of the first byte to decode.</param>
		/// <param name="byteCount">The number of bytes to decode.</param>
		/// <param name="chars">The character array to contain the
		/// resulting set of characters.</param>
		/// <param name="charIndex">The index at which to start writing the resulting set of characters.</param>
		/// <returns>
		/// The actual number of characters written into <paramref name="chars"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="bytes"/> is <b>null</b>.
		/// <br/>-or-<br/>
		/// <paramref name="chars"/> is <b>null</b>.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="byteIndex"/> is less than zero.
		/// </exception>
		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			if (bytes == null)
			{
				throw new ArgumentNullException("bytes");
			}
			if (chars == null)
			{
				throw new ArgumentNullException("chars");
			}

			// As in GetBytes, an index equal to bytes.Length passes so that a zero-length request
			// at the end is accepted.
			if (byteIndex > bytes.Length)
			{
				throw new InvalidOperationException("Input offset is outside the bounds of an array.");
			}
			if (byteIndex < 0)
			{
				throw new ArgumentOutOfRangeException("Input offset is outside the bounds of an array.");
			}
			if (byteCount < 0 || (byteIndex + byteCount > bytes.Length))
			{
				throw new ArgumentException("Count is outside the bounds of an array.", "byteCount");
			}

			if (charIndex < 0)
			{
				throw new InvalidOperationException("Output offset is outside the bounds of an array.");
			}
			if (charIndex > chars.Length)
			{
				throw new InvalidOperationException("Output offset is outside the bounds of an array.");
			}
			// Each byte becomes one character, so byteCount characters must fit from charIndex
			// onward.
			if (charIndex + byteCount > chars.Length)
			{
				throw new InvalidOperationException("Output array is too small.");
			}

			for (int i = 0; i < byteCount; i++)
			{
				// Widens each byte to the character with the same code, for example 0xE9 to
				// U+00E9, so all 256 byte values decode to distinct characters.
				chars[charIndex + i] = (char) bytes[byteIndex + i];
			}

			return byteCount;
		}

		/// <summary>
		/// Calculates the number of bytes produced by encoding a set of characters
		/// from the specified character array.
		/// </summary>
		/// <param name="chars">The character array containing the set of characters to encode.</param>
		/// <param name="index">The index of the first character to encode.</param>
		/// <param name="count">The number of characters to encode.</param>
		/// <returns>
		/// The number of bytes produced by encoding the specified characters.
		/// </returns>
		public override int GetByteCount(char[] chars, int index, int count)
		{
			// The arguments are not checked; the result is count because the width is fixed.
			return count;
		}

		/// <summary>
		/// Calculates the number of characters produced by decoding a sequence
		/// of bytes from the specified byte array.
		/// </summary>
		/// <param name="bytes">The byte array containing the sequence of bytes to decode.</param>
		/// <param name="index">The index of the first byte to decode.</param>
		/// <param name="count">The number of bytes to decode.</param>
		/// <returns>
		/// The number of characters produced by decoding the specified sequence of bytes.
		/// </returns>
		public override int GetCharCount(byte[] bytes, int index, int count)
		{
			return count;
		}

		/// <summary>
		/// Calculates the maximum number of bytes produced by encoding the
		/// specified number of characters.
		/// </summary>
		/// <param name="charCount">The number of characters to encode.</param>
		/// <returns>
		/// The maximum number of bytes produced by encoding the specified number of characters.
		/// </returns>
		public override int GetMaxByteCount(int charCount)
		{
			// Fixed width, so the maximum equals the exact count.
			return charCount;
		}

		/// <summary>
		/// Calculates the maximum number of characters produced by decoding the specified number of bytes.
		/// </summary>
		/// <param name="byteCount">The number of bytes to decode.</param>
		/// <returns>
		/// The maximum number of characters produced by decoding the specified number of bytes.
		/// </returns>
		public override int GetMaxCharCount(int byteCount)
		{
			return byteCount;
		}
	}
}
