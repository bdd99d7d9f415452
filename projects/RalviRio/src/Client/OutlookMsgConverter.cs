using System.IO;
using RalviRio.Core;

/// <summary>
/// Messages between MIME (.eml) and Outlook's .msg format, by MsgKit's converter (no Outlook needed). The Outlook
/// version the callers pass does not change the file: MsgKit writes Unicode .msg files, which every Outlook reads.
/// </summary>
internal static class OutlookMsgConverter
{
    private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

    public static MSMemoryStream ToOutlookMsg(Stream mimeStream, int outlookVersion)
    {
        var msg = new MSMemoryStream();
        MsgKit.Converter.ConvertEmlToMsg(mimeStream, msg);
        msg.Position = 0;
        return msg;
    }

    public static void ToOutlookMsg(string mimeFileName, string msgFileName, int outlookVersion)
    {
        MsgKit.Converter.ConvertEmlToMsg(mimeFileName, msgFileName);
    }

    public static MSMemoryStream FromOutlookMsg(Stream msgStream)
    {
        var mime = new MSMemoryStream();
        MsgKit.Converter.ConvertMsgToEml(msgStream, mime);
        mime.Position = 0;
        return mime;
    }

    /// <summary>
    /// Whether the stream (read from its start, position restored) is an OLE compound file, the container of .msg files.
    /// </summary>
    public static bool IsOutlookMsg(Stream stream)
    {
        long position = stream.Position;
        var head = new byte[CompoundFileSignature.Length];
        int read = stream.Read(head, 0, head.Length);
        stream.Position = position;
        if (read != head.Length)
            return false;
        for (int i = 0; i < head.Length; i++)
            if (head[i] != CompoundFileSignature[i])
                return false;
        return true;
    }
}
