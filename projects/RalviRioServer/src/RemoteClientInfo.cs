/*
 * Where a request comes from: the remote end point of the connection, its address as text and,
 * where the listener authenticated the caller by Windows, the caller's security identifier.
 * Passed along with every log-in and session invocation, and written to and read from binary
 * requests.
 */
using System;
using System.IO;
using System.Net;

internal sealed class RemoteClientInfo
{
	private readonly IPEndPoint _remoteEndPoint;

	public RemoteClientInfo(IPEndPoint remoteEndPoint)
	{
		if (remoteEndPoint == null)
		{
			throw new ArgumentNullException(nameof(remoteEndPoint));
		}

		_remoteEndPoint = remoteEndPoint;
	}

	public IPEndPoint RemoteEndPoint
	{
		get { return _remoteEndPoint; }
	}

	public string IPAddress
	{
		get { return _remoteEndPoint.Address.ToString(); }
	}

	public bool IPAddressIsLoopback
	{
		get { return System.Net.IPAddress.IsLoopback(_remoteEndPoint.Address); }
	}

	public string IdentitySid { get; set; }

	public void Serialize(BinaryWriter writer)
	{
		byte[] address = _remoteEndPoint.Address.GetAddressBytes();
		writer.Write((byte)address.Length);
		writer.Write(address);
		writer.Write(_remoteEndPoint.Port);
		writer.Write(IdentitySid != null);
		if (IdentitySid != null)
		{
			writer.Write(IdentitySid);
		}
	}

	public static RemoteClientInfo Deserialize(BinaryReader reader)
	{
		byte[] address = reader.ReadBytes(reader.ReadByte());
		int port = reader.ReadInt32();
		RemoteClientInfo info = new RemoteClientInfo(new IPEndPoint(new System.Net.IPAddress(address), port));
		if (reader.ReadBoolean())
		{
			info.IdentitySid = reader.ReadString();
		}
		return info;
	}
}
