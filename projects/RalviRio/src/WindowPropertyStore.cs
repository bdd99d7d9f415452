/*
 * Wraps the shell property store of one form so callers can write string and boolean properties by
 * PropertyKey. The store is fetched once, in the constructor, from the window handle. Each setter
 * wraps its value in a PropertyValue that is disposed right after SetValue.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

internal sealed class WindowPropertyStore
{
    private IPropertyStore store;

    public WindowPropertyStore(Form window)
    {
        // Passed as riid, the id of the interface returned through the out parameter. Reading
        // window.Handle creates the handle if the form doesn't have one yet.
        Guid propertyStoreId = new Guid("886d8eeb-8cf2-4446-8d02-cdba1dbdcf99");
        WindowPropertyNativeMethods.SHGetPropertyStoreForWindow(window.Handle, ref propertyStoreId, out store);
    }

    public void SetStringValue(PropertyKey propertyKey, string value)
    {
        using (var propertyValue = new PropertyValue())
        {
            propertyValue.Value = value;
            store.SetValue(ref propertyKey, propertyValue);
        }
    }

    public void SetBoolValue(PropertyKey propertyKey, bool value)
    {
        using (var propertyValue = new PropertyValue())
        {
            propertyValue.Value = value;
            store.SetValue(ref propertyKey, propertyValue);
        }
    }

    internal PropertyValue GetValue(PropertyKey propertyKey)
    {
        PropertyValue propertyValue;
        store.GetValue(ref propertyKey, out propertyValue);
        return propertyValue;
    }

    [SuppressUnmanagedCodeSecurity]
    internal static class WindowPropertyNativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "SHGetPropertyStoreForWindow", SetLastError = true)]
        internal static extern int SHGetPropertyStoreForWindow(IntPtr handle, ref Guid riid, out IPropertyStore propertyStore);
    }
}
