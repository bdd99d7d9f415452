/*
 * A connection that sends and receives ArchiveMessage objects and carries a separate data stream.
 */
using System.IO;

internal interface IArchiveChannel
{
    int Connect();
    void Close();
    void Send(ArchiveMessage archive);
    ArchiveMessage Recv();
    bool IsConnected { get; }
    void SetData(Stream stream);
    Stream GetData();
}
