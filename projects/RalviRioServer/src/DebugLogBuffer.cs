using System.IO;
using System.Text;

/// <summary>
/// A server-side worker's debug log kept in memory (UTF-8 lines), which the client downloads when the run ends
/// (the job scheduler's and the server workers' DownloadDebugLog).
/// </summary>
internal sealed class DebugLogBuffer : DebugLogWriter
{
	private readonly object _syncObj = new object();
	private MemoryStream _buffer = new MemoryStream();

	public override void WriteLine(string line)
	{
		byte[] data = Encoding.UTF8.GetBytes(line + "\r\n");
		lock (_syncObj)
		{
			_buffer?.Write(data, 0, data.Length);
		}
	}

	public long Length
	{
		get
		{
			lock (_syncObj)
			{
				return _buffer?.Length ?? 0;
			}
		}
	}

	public void CopyTo(Stream destination)
	{
		lock (_syncObj)
		{
			_buffer?.WriteTo(destination);
		}
	}

	public override void Dispose()
	{
		lock (_syncObj)
		{
			DisposeHelper.DisposeAndNull(ref _buffer);
		}
	}
}
