/*
 * Declares a callback that takes an unmanaged IVssWriterComponents pointer and returns a bool; the
 * raw pointer in its signature is why it must be declared unsafe.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Emit;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using RalviRio.Vss;

namespace RalviRio.Vss
{
	/// <summary>
	/// The returned bool crosses to native code as one byte.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe delegate bool WriterComponentsDelegate(IVssWriterComponents* pComponents);
}
