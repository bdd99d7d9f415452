// Stand-in for the product-key checks of the licence code (key format, checksum and trial date are not in the first
// commit). It recognizes no key: every check refuses, so the licence checks that rest on it stay in force.
using System;

namespace RalviRio.Common
{
	internal static class ProductKeyUtils
	{
		public static bool ValidateProductKeyChecksum(string productKey)
		{
			return false;
		}

		public static bool TryGetProductKeyType(string productKey, out char productKeyType, out byte[] productKeyDateBuffer)
		{
			productKeyType = '\0';
			productKeyDateBuffer = null;
			return false;
		}

		public static DateTime? TryGetDateFromBuffer(byte[] productKeyDateBuffer)
		{
			return null;
		}
	}
}
