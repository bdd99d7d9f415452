using System.IO;
using System.IO.Pipes;

/// <summary>
/// Opens the named pipe of the MAPI helper process (MapiClientLauncher starts it with the pipe's name) for PipeClient.
/// </summary>
internal static class PipeConnector
{
    private const int ConnectTimeoutMilliseconds = 5000;

    public static Stream Connect(string pipeName)
    {
        var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
        try
        {
            pipe.Connect(ConnectTimeoutMilliseconds);
            return pipe;
        }
        catch
        {
            pipe.Dispose();
            throw;
        }
    }
}

/// <summary>
/// The kind of a request PipeClient sends to the MAPI helper (its first byte). No values are given (the helper's source is not
/// included): numbered from 1 in the order PipeClient's requests appear.
/// </summary>
internal enum MSRC_Pipe_Type : byte
{
    ARC = 1,
    DATA = 2,
    GETDATA = 3,
}
