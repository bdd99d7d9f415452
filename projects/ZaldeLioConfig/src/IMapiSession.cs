/*
 * Describes a stateful MAPI session. GetSubfolders, EnumMessages and NextMessages take no store or
 * folder argument, so they act on whatever SelectMsgStore and SelectFolder last chose.
 * EnumMessages returns an int, and NextMessages then fetches messages in batches of a given count.
 * Folders, messages and stores are named by EntryID strings, and Initialize and Uninitialize
 * bracket the session.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal interface IMapiSession
{
    void ConvertEmlToMsg(string FileNameEML, string FileNameMSG, int Flags);
    void ConvertMsgToEml(string FileNameMSG, string FileNameEML, int Flags);
    string CreateFolder(string DisplayName, bool Select);
    string CreateMessage(Stream MimeStream, DateTime DateTimeFields, int Flags);
    void DeleteMessage(string EntryID);
    int EnumMessages();
    List<string> GetMsgStoreErrors();
    List<MsgStore> GetMsgStores();
    List<MapiFolder> GetSubfolders();
    string GetTransportMessageHeaders(string EntryID);
    void Initialize();
    void Logon(string ProfileOrPSTFileName, string PSTPassword, bool Interactive);
    List<MapiMessage> NextMessages(int Count);
    /// <summary>
    /// Returns the message as a MIME stream and sets IsPlainText through the out parameter.
    /// </summary>
    Stream GetMessageMimeStream(string EntryID, int Flags, out bool IsPlainText);
    void SelectFolder(string EntryID);
    void SelectMsgStore(string EntryID);
    void Uninitialize();
}
