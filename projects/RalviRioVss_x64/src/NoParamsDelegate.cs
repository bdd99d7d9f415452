/*
 * Declares a parameterless callback type that returns a bool.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using RalviRio.Vss;

namespace RalviRio.Vss
{
	/// <summary>
	/// The result is marshaled as a one-byte value.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public delegate bool NoParamsDelegate();
}
