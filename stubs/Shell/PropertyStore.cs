/*
 * Stand-in for the Windows shell's property store types (propsys.h): the COM interface IPropertyStore
 * that SHGetPropertyStoreForWindow (shell32.dll) returns and the PROPVARIANT wrapper PropertyValue
 * written through it (taskbar pinning: AppUserModel properties of a window). Windows only; under
 * Mono shell32.dll is missing and the call fails.
 */
using System;
using System.Runtime.InteropServices;

[ComImport]
[Guid("886d8eeb-8cf2-4446-8d02-cdba1dbdcf99")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IPropertyStore
{
    void GetCount(out uint propertyCount);

    void GetAt(uint propertyIndex, out PropertyKey key);

    void GetValue(ref PropertyKey key, out PropertyValue pv);

    void SetValue(ref PropertyKey key, [In] PropertyValue pv);

    void Commit();
}

/// <summary>
/// A PROPVARIANT holding a string (VT_LPWSTR) or a boolean (VT_BOOL).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal sealed class PropertyValue : IDisposable
{
    private const ushort VT_EMPTY = 0;
    private const ushort VT_BOOL = 11;
    private const ushort VT_LPWSTR = 31;

    private ushort valueType;
    private ushort reserved1;
    private ushort reserved2;
    private ushort reserved3;
    private IntPtr pointerValue;
    private int extra;

    public object Value
    {
        get
        {
            switch (valueType)
            {
                case VT_LPWSTR: return Marshal.PtrToStringUni(pointerValue);
                case VT_BOOL: return pointerValue.ToInt64() != 0;
                default: return null;
            }
        }
        set
        {
            Clear();
            if (value is string text)
            {
                valueType = VT_LPWSTR;
                pointerValue = Marshal.StringToCoTaskMemUni(text);
            }
            else if (value is bool flag)
            {
                valueType = VT_BOOL;
                pointerValue = new IntPtr(flag ? -1 : 0); // VARIANT_TRUE / VARIANT_FALSE
            }
            else if (value != null)
            {
                throw new ArgumentException("Only strings and booleans are supported.", nameof(value));
            }
        }
    }

    private void Clear()
    {
        if (valueType == VT_LPWSTR && pointerValue != IntPtr.Zero)
        {
            Marshal.FreeCoTaskMem(pointerValue);
        }
        valueType = VT_EMPTY;
        pointerValue = IntPtr.Zero;
    }

    public void Dispose()
    {
        Clear();
        GC.SuppressFinalize(this);
    }

    ~PropertyValue()
    {
        Clear();
    }
}
