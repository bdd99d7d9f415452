/*
 * Mirrors the native PROPERTYKEY layout, a format GUID followed by an integer property id, so a
 * key can be passed by reference to IPropertyStore calls; Create builds one in a single
 * expression.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
internal struct PropertyKey
{
    private Guid formatId;
    private int propertyId;

    public Guid FormatId
    {
        get { return formatId; }
        set { formatId = value; }
    }

    public int PropertyId
    {
        get { return propertyId; }
        set { propertyId = value; }
    }

    public static PropertyKey Create(Guid formatId, int propertyId)
    {
        return new PropertyKey { FormatId = formatId, PropertyId = propertyId };
    }
}
