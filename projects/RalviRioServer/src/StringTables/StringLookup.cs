/*
 * Reads four letters per output character as 4-bit digits offset from 'a', lowest first. It then
 * subtracts a 16-bit shift that starts at the key and rises by 1789 per character.
 */
namespace StringTables
{
	internal class StringLookup
	{
		public StringLookup()
		{
		}

		public static string DecodeString(string encoded, int key)
		{
			ushort shift = (ushort)key;
			char[] chars = new char[encoded.Length / 4];
			for (int i = 0; i < chars.Length; i++)
			{
				ushort value = (ushort)(encoded[4 * i] - 'a' + (encoded[4 * i + 1] - 'a' << 4) + (encoded[4 * i + 2] - 'a' << 8) + (encoded[4 * i + 3] - 'a' << 12));
				value -= shift;
				chars[i] = (char)value;
				shift += 1789;
			}
			return new string(chars);
		}
	}
}
