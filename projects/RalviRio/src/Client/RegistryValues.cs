using System;
using Microsoft.Win32;

/// <summary>
/// The string values of one registry key by name: reading gives null for a missing key or value; writing creates the key,
/// and a null value removes the value.
/// </summary>
internal sealed class RegistryValues : IDisposable
{
    private readonly RegistryKey root;
    private readonly string path;
    private RegistryKey key;

    public RegistryValues(RegistryKey root, string path)
    {
        this.root = root ?? throw new ArgumentNullException(nameof(root));
        this.path = path ?? throw new ArgumentNullException(nameof(path));
        key = root.OpenSubKey(path, false);
    }

    public string this[string name]
    {
        get
        {
            return key?.GetValue(name) as string;
        }
        set
        {
            if (key == null || !IsWritable)
            {
                key?.Dispose();
                key = root.CreateSubKey(path);
                IsWritable = true;
            }
            if (value == null)
            {
                key.DeleteValue(name, false);
            }
            else
            {
                key.SetValue(name, value, RegistryValueKind.String);
            }
        }
    }

    private bool IsWritable { get; set; }

    public void Dispose()
    {
        key?.Dispose();
        key = null;
    }
}
