/*
 * Holds an array descriptor in a byte-packed native layout with fixed 32-character ANSI name
 * fields. ComputeLength(n) gives the descriptor size plus n bound records placed right after it.
 */
using System.Runtime.InteropServices;

namespace FirebirdSql.Data.Client.Common
{
	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	struct ArrayDescMarshal
	{
		public byte DataType;
		public byte Scale;
		public short Length;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string FieldName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string RelationName;
		public short Dimensions;
		public short Flags;

		/// <summary>
		/// With n = i this is the byte offset of bound i; with n equal to the bound count it is the
		/// whole block size.
		/// </summary>
		public static int ComputeLength(int n)
		{
			return Marshal.SizeOf(typeof(ArrayDescMarshal)) + n * Marshal.SizeOf(typeof(ArrayBoundMarshal));
		}
	}
}
