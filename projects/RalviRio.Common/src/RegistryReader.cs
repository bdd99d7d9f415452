/*
 * Reads and writes single registry values in a given hive and view. A missing key or value reads
 * as null; writing null removes the value.
 */
using Microsoft.Win32;

public static class RegistryReader
{
    public static string GetStringValue(RegistryHive hive, string keyName, string valueName, RegistryView view)
    {
        using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
        using (RegistryKey key = baseKey.OpenSubKey(keyName, false))
        {
            if (key == null)
            {
                return null;
            }

            object value = key.GetValue(valueName);
            return value == null ? null : value.ToString();
        }
    }

    /// <summary>
    /// Reads the unnamed (default) value of a key.
    /// </summary>
    public static string GetDefaultValue(RegistryHive hive, string keyName, RegistryView view)
    {
        return GetStringValue(hive, keyName, string.Empty, view);
    }

    public static void SetStringValue(RegistryHive hive, string keyName, string valueName, string value, RegistryView view)
    {
        using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
        using (RegistryKey key = baseKey.CreateSubKey(keyName))
        {
            if (value == null)
            {
                key.DeleteValue(valueName, false);
            }
            else
            {
                key.SetValue(valueName, value, RegistryValueKind.String);
            }
        }
    }

    /// <summary>
    /// All values of a key as text (an empty set for a missing key).
    /// </summary>
    public static PropertyBag ReadPropertySet(RegistryHive hive, string keyName, RegistryView view)
    {
        PropertyBag properties = new PropertyBag();
        using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
        using (RegistryKey key = baseKey.OpenSubKey(keyName, false))
        {
            if (key != null)
            {
                foreach (string valueName in key.GetValueNames())
                {
                    properties[valueName] = key.GetValue(valueName)?.ToString();
                }
            }
        }
        return properties;
    }

    /// <summary>
    /// Writes each property as a string value of the key.
    /// </summary>
    public static void WritePropertySet(RegistryHive hive, string keyName, RegistryView view, PropertyBag properties)
    {
        foreach (string name in properties.Keys)
        {
            SetStringValue(hive, keyName, name, properties[name], view);
        }
    }
}
