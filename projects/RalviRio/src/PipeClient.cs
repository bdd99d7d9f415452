/*
 * Exchanges archives and raw data with the service over a stream opened by PipeConnector. Connect
 * must run first, since every other method uses _client. Outgoing frames start with a one-byte
 * type tag followed by a 4-byte length from BitConverter: Send writes a serialized archive,
 * SetData a raw stream, and GetData only the tag before reading a size-prefixed reply. Recv reads
 * a size-prefixed archive with no tag. Close drops _client, which IsConnected reports on.
 */
using System;
using System.Text;
using System.IO;

/// <summary>
/// Client side of the pipe connection to the service.
/// </summary>
internal sealed class PipeClient : IArchiveTransport
{
	private const int SEND_BUFSIZE = 8192;
	private const int RECV_BUFSIZE = 8192;

    private const int PIPE_CONNECTION_TIMEOUT = 5000; //ms

    private Stream _client = null;

    private string _connectionName = string.Empty;

    public PipeClient(string connectionname)
    {
        this._connectionName = connectionname;
    }

    /// <summary>
    /// Establish a connection to the service's host
    /// </summary>
    /// <returns>the connection's check value</returns>
    public int Connect()
    {
        this._client = PipeConnector.Connect(_connectionName);

        byte[] lpdwValue = new byte[4];
        // The first 4 bytes the service sends are returned as the check value.
        StreamCopier.ReadExact(_client, lpdwValue, 0, 4);
        return BitConverter.ToInt32(lpdwValue, 0);
    }

    /// <summary>
    /// disable the interactive connection
    /// </summary>
    public void Close()
    {
        if (_client != null)
        {
            try
            {
                this._client.Close();
            }
            finally
            {
                // The field is cleared even if Close throws, so IsConnected becomes false either
                // way.
                _client = null;
            }
        }
    }

	/// <summary>
	/// send the specified archive via the connection.
    /// Sends: Type (1), Archive size (4), Archive
	/// </summary>
	public void Send(FieldArchive archive)
	{
		// The archive is serialized into memory first so its length is known for the header;
		// CopyToStream runs the validity check and can throw before any byte is sent.
		using (Stream strm = GetArchiveStream(archive))
		{
            this._client.WriteByte((byte)MSRC_Pipe_Type.ARC);

			// Example: an archive of three int fields is 3 × (12 + 4) = 48 bytes, so the header
			// carries 48.
			byte[] lpdwValue = BitConverter.GetBytes(Convert.ToUInt32(strm.Length));
			this._client.Write(lpdwValue, 0, lpdwValue.Length);

			byte[] result = new byte[SEND_BUFSIZE];
			// Copies in chunks of up to 8192 bytes, e.g. 20000 bytes go as 8192, 8192 and 3616.
			int ret = strm.Read(result, 0, SEND_BUFSIZE);
			while (ret > 0)
			{
                this._client.Write(result, 0, ret);
                ret = strm.Read(result, 0, SEND_BUFSIZE);
			}

            this._client.Flush();
		}
	}

	public void SetData(Stream stream)
	{
        this._client.WriteByte((byte)MSRC_Pipe_Type.DATA);

		byte[] lpdwValue = BitConverter.GetBytes(Convert.ToUInt32(stream.Length));
		this._client.Write(lpdwValue, 0, lpdwValue.Length);
		// Rewinding sends the whole stream, matching the length header, which counts all of it.
		stream.Seek(0, SeekOrigin.Begin);
		StreamCopier.CopyToEnd( stream, this._client );
	}

	private static Stream GetArchiveStream(FieldArchive archive)
	{
        RalviRio.Core.MSMemoryStream strm = new RalviRio.Core.MSMemoryStream( archive.GetResultingBufferSize() );
		archive.CopyToStream(strm);
		// Rewound so Send reads from the first byte.
		strm.Seek(0, SeekOrigin.Begin);
		return strm;
	}

	/// <summary>
	/// Receive is a blocking call.
    /// Receives: Archive Size (4), Archive
	/// </summary>
	public FieldArchive Recv()
	{
        FieldArchive res = null;
		uint dwSize;
		byte[] lpdwValue = new byte[4];

        StreamCopier.ReadExact(this._client, lpdwValue, 0, 4);
        dwSize = BitConverter.ToUInt32(lpdwValue, 0);
            
        using (RalviRio.Core.MSMemoryStream strm = new RalviRio.Core.MSMemoryStream())
        {
            lpdwValue = new byte[RECV_BUFSIZE];

            int bytesReadInLoop = 0;
            while (dwSize > 0)
            {
                // Example: a size of 10000 is read as 8192 and then 1808 bytes.
                int toRead = (int)Math.Min(dwSize, (uint)RECV_BUFSIZE);
                bytesReadInLoop = this._client.Read(lpdwValue, 0, toRead);
                if (bytesReadInLoop <= 0)
                {
                    // A read of zero or less means the stream ended before the announced size.
                    throw new EndOfStreamException("Connection closed before the archive was received completely.");
                }
                strm.Write(lpdwValue, 0, bytesReadInLoop);
                dwSize -= Convert.ToUInt32(bytesReadInLoop);
            }

            // The constructor seeks to the start and copies each field into its own buffer, so
            // disposing strm afterwards is harmless.
            res = new FieldArchive(strm);
        }
        return res;
	}

	/// <summary>
	/// Blocking call to get the result data.
    /// Received: Data size (4), Data
	/// </summary>
	public Stream GetData()
	{
        this._client.WriteByte((byte)MSRC_Pipe_Type.GETDATA);

		// receive buffer size
		byte[] lpdwValue = new byte[4];
		StreamCopier.ReadExact(this._client, lpdwValue, 0, 4);
		// Sizes above int.MaxValue become negative in this cast and are rejected below.
		int dataSize = (int)BitConverter.ToUInt32(lpdwValue, 0);
		if (dataSize < 0)
		{
			throw new IOException("Received data size is out of range.");
		}

		// receive buffer
		RalviRio.Core.MSMemoryStream mwm = new RalviRio.Core.MSMemoryStream();
		try
		{
			StreamCopier.Copy( this._client, mwm, dataSize );
			mwm.Seek(0, SeekOrigin.Begin);
			return mwm;
		}
        catch
        {
            // The buffer is disposed only on failure; on success the caller owns the returned
            // stream.
            DisposeHelper.DisposeAndNull(ref mwm);
            throw;
        }
	}

    public bool IsConnected
    {
        // Only tells whether Connect ran without a later Close, not whether the pipe is still
        // open.
        get { return _client != null; }
    }
}
