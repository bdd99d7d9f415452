/*
 * Implements the MAPI store provider by forwarding each call to a MapiRpcProxy that runs over the
 * given transport. Message content does not travel in the proxy arguments. CreateMessage puts the
 * MIME stream on the transport with SetData before the call, and GetMessageMimeStream reads the
 * result back with GetData after the call. Null entry ids and logon strings become empty strings
 * before they are sent.
 */
using System;
using System.Collections.Generic;

using System.IO;

internal sealed class MapiServiceClient
    : IMapiStoreProvider
{
    private MapiRpcProxy _proxy;
    private IArchiveTransport _transport;

    public MapiServiceClient(IArchiveTransport transport)
    {
        // The transport is required because both the proxy and the stream-passing methods use it.
        if (transport == null)
            throw new ArgumentNullException("transport");

        _transport = transport;
        _proxy = new MapiRpcProxy(_transport);
    }

    public void ConvertEmlToMsg(string FileNameEML, string FileNameMSG, int Flags)
    {
        _proxy.ConvertEmlToMsg(FileNameEML, FileNameMSG, Flags);
    }

    public void ConvertMsgToEml(string FileNameMSG, string FileNameEML, int Flags)
    {
        _proxy.ConvertMsgToEml(FileNameMSG, FileNameEML, Flags);
    }

    public string CreateFolder(string DisplayName, bool Select)
    {
        return _proxy.CreateFolder(DisplayName, Select);
    }

    public string CreateMessage(Stream MimeStream, DateTime DateTimeFields, int Flags)
    {
        // The stream must be placed on the transport before the proxy call, since the call itself
        // carries only the date parts and flags.
        _transport.SetData(MimeStream);

        // Day, month, year, hour, minute and second are each sent as a short. Sub-second parts and
        // the DateTime kind are not sent.
        return _proxy.CreateMessage(
            (short)DateTimeFields.Day,
            (short)DateTimeFields.Month,
            (short)DateTimeFields.Year,
            (short)DateTimeFields.Hour,
            (short)DateTimeFields.Minute,
            (short)DateTimeFields.Second,
            Flags);
    }

    public void DeleteMessage(string EntryID)
    {
        _proxy.DeleteMessage(EntryID);
    }

    public int EnumMessages()
    {
        return _proxy.EnumMessages();
    }

    public List<string> GetMsgStoreErrors()
    {
        return _proxy.GetMsgStoreErrors();
    }

    public List<MapiMsgStore> GetMsgStores()
    {
        return _proxy.GetMsgStores();
    }

    public List<string> GetProfileNames()
    {
        return _proxy.GetProfileNames();
    }

    public List<MapiFolder> GetSubfolders()
    {
        return _proxy.GetSubFolders();
    }

    public string GetTransportMessageHeaders(string EntryID)
    {
        return _proxy.GetTransportMessageHeaders(EntryID);
    }

    public void Initialize()
    {
        _proxy.Initialize();
    }

    public void Logon(string ProfileOrPSTFileName, string PSTPassword, bool Interactive)
    {
        // Null strings are replaced with empty strings before the call.
        if (ProfileOrPSTFileName == null) ProfileOrPSTFileName = string.Empty;
        if (PSTPassword == null) PSTPassword = string.Empty;

        _proxy.Logon(ProfileOrPSTFileName, PSTPassword, Interactive);
    }

    public List<MapiMessage> NextMessages(int Count)
    {
        return _proxy.NextMessages(Count);
    }

    public Stream GetMessageMimeStream(string EntryID, int Flags, out bool IsPlainText)
    {
        // The proxy call fills IsPlainText and leaves the message on the transport, so GetData
        // must come after it.
        _proxy.GetMessageMimeStream(EntryID, Flags, out IsPlainText);

        return _transport.GetData();
    }

    public void SelectFolder(string EntryID)
    {
        // A null entry id is sent as an empty string.
        if (EntryID == null) EntryID = string.Empty;

        _proxy.SelectFolder(EntryID);
    }

    public void SelectMsgStore(string EntryID)
    {
        // A null entry id is sent as an empty string.
        if (EntryID == null) EntryID = string.Empty;

        _proxy.SelectMsgStore(EntryID);
    }

    public void Uninitialize()
    {
        _proxy.Uninitialize();
    }
}
