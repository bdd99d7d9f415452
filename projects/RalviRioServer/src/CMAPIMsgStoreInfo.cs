/*
 * CMAPIMsgStoreInfo carries one message store's details (entry id, provider, support mask, display
 * name and default flag) across a NativeOutlookBuffer. WriteTo and ReadFrom must use the same slot
 * numbers and value kinds.
 */
using dm = PortableInterfaces;
using dx = NativeOutlook;


public sealed class CMAPIMsgStoreInfo : dx.NativeOutlookMsg
{
    public string EntryID
    {
		get;
		set;
	}

	public string MdbProvider
	{
		get;
		set;
	}

	public int SupportMask
	{
		get;
		set;
	}

	public string DisplayName
    {
		get;
		set;
	}

	public bool IsDefaultStore
	{
		get;
		set;
	}

	public void WriteTo(dx.NativeOutlookBuffer sink)
    {
        // Each field has a fixed slot from 0 to 4. Only DisplayName uses the Unicode string calls,
        // so its read and write must both stay Unicode.
        sink.WriteString(0, EntryID);
	    sink.WriteString(1, MdbProvider);
	    sink.WriteInt32(2, SupportMask);
	    sink.WriteUnicodeString(3, DisplayName);
	    sink.WriteBoolean(4, IsDefaultStore);
    }

    public void ReadFrom(dx.NativeOutlookBuffer source)
    {
        EntryID = source.ReadString(0);
        MdbProvider = source.ReadString(1);
        SupportMask = source.ReadInt32(2);
        DisplayName = source.ReadUnicodeString(3);
        IsDefaultStore = source.ReadBoolean(4);
    }
}
