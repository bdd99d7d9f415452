/*
 * Declares the comctl32 PropertySheet call, which shows a property sheet described by a
 * PROPSHEETHEADER.
 */
using System.Runtime.InteropServices;

internal sealed class ComCtl32Interop
{
    [DllImport("comctl32.dll", EntryPoint = "PropertySheet")]
    public static extern int PropertySheet([In, MarshalAs(UnmanagedType.Struct)] ref PROPSHEETHEADER psh);
}
