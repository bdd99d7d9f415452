/*
 * Client side of a request/reply protocol with a helper process. MapiRpcProxy turns each method
 * call into one MsrcArchive request carrying an opcode and the proxy's session ID, sends it
 * through an IArchiveTransport and waits for the reply. Every reply is checked the same way: if
 * field 0x2714 (MsrcArchive.IDX_TYPE) holds 2, the reply is read into a ServerException and thrown; otherwise the result
 * sits in field 0x2715 (IDX_RESULT), or the call returns nothing. MapiFolder, MapiMessage and MapiMsgStore are
 * plain records rebuilt from returned archives through Deserialize with fixed field indices. All
 * calls of one proxy share its transport and session ID, and some calls send no store or folder ID
 * at all.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Folder record moved as an archive. Serialize and Deserialize must use the same index and the
/// same string kind for each field; for example, DisplayName is wide at index 1 on both sides. A
/// mismatch would read a value from the wrong slot.
/// </summary>
internal sealed class MapiFolder : IArchiveSerializable
{
	private string entryID;
	public string EntryID
	{
		get
		{
			return entryID;
		}
		set
		{
			entryID = value;
		}
	}

	private string displayName;
	public string DisplayName
	{
		get
		{
			return displayName;
		}
		set
		{
			displayName = value;
		}
	}

	private int folderType;
	public int FolderType
	{
		get
		{
			return folderType;
		}
		set
		{
			folderType = value;
		}
	}

	private int specialFolder;
	public int SpecialFolder
	{
		get
		{
			return specialFolder;
		}
		set
		{
			specialFolder = value;
		}
	}

	private string containerClass;
	public string ContainerClass
	{
		get
		{
			return containerClass;
		}
		set
		{
			containerClass = value;
		}
	}


	/// <summary>
	/// Writes the five fields at indices 0 to 4. EntryID and ContainerClass use WriteString while
	/// DisplayName uses WriteWString, so a reader has to match each kind.
	/// </summary>
	public void Serialize( ISerializationArchive dest)
	{
		dest.WriteString(0, this.EntryID);
		dest.WriteWString(1, this.DisplayName);
		dest.WriteInt(2, this.FolderType);
		dest.WriteInt(3, this.SpecialFolder);
		dest.WriteString(4, this.ContainerClass);
	}

	/// <summary>
	/// Reads the fields back from the same indices; GetSubFolders calls this once per archive in
	/// its reply list.
	/// </summary>
	public void Deserialize( ISerializationArchive source)
	{
		this.EntryID = source.ReadString(0);
		this.DisplayName = source.ReadWString(1);
		this.FolderType = source.ReadInt(2);
		this.SpecialFolder = source.ReadInt(3);
		this.ContainerClass = source.ReadString(4);
	}
}

/// <summary>
/// Message record returned in batches by NextMessages. All its timestamps are kept as strings, and
/// no parsing happens here.
/// </summary>
internal sealed class MapiMessage : IArchiveSerializable
{
	private string entryID;
	public string EntryID
	{
		get
		{
			return entryID;
		}
		set
		{
			entryID = value;
		}
	}

	private string subject;
	public string Subject
	{
		get
		{
			return subject;
		}
		set
		{
			subject = value;
		}
	}

	private string messageClass;
	public string MessageClass
	{
		get
		{
			return messageClass;
		}
		set
		{
			messageClass = value;
		}
	}

	private string internetMessageID;
	public string InternetMessageID
	{
		get
		{
			return internetMessageID;
		}
		set
		{
			internetMessageID = value;
		}
	}

	private string searchKey;
	public string SearchKey
	{
		get
		{
			return searchKey;
		}
		set
		{
			searchKey = value;
		}
	}

	private string longtermEntryIDFromTable;
	public string LongtermEntryIDFromTable
	{
		get
		{
			return longtermEntryIDFromTable;
		}
		set
		{
			longtermEntryIDFromTable = value;
		}
	}

	private int messageFlags;
	public int MessageFlags
	{
		get
		{
			return messageFlags;
		}
		set
		{
			messageFlags = value;
		}
	}

	private string sentMailEntryID;
	public string SentMailEntryID
	{
		get
		{
			return sentMailEntryID;
		}
		set
		{
			sentMailEntryID = value;
		}
	}

	private string lastModificationTime;
	public string LastModificationTime
	{
		get
		{
			return lastModificationTime;
		}
		set
		{
			lastModificationTime = value;
		}
	}

	private string messageDeliveryTime;
	public string MessageDeliveryTime
	{
		get
		{
			return messageDeliveryTime;
		}
		set
		{
			messageDeliveryTime = value;
		}
	}

	private bool isFollowUpRequired;
	public bool IsFollowUpRequired
	{
		get
		{
			return isFollowUpRequired;
		}
		set
		{
			isFollowUpRequired = value;
		}
	}

	private bool isHeader;
	public bool IsHeader
	{
		get
		{
			return isHeader;
		}
		set
		{
			isHeader = value;
		}
	}

	private string clientSubmitTime;
	public string ClientSubmitTime
	{
		get
		{
			return clientSubmitTime;
		}
		set
		{
			clientSubmitTime = value;
		}
	}


	/// <summary>
	/// Indices are written in hex here (0x0 to 0xc) and read in decimal in Deserialize (0 to 12);
	/// they are the same numbers, e.g. 0xa is 10 for IsFollowUpRequired. A new field needs an index
	/// unused in both methods, such as 13 (0xd).
	/// </summary>
	public void Serialize( ISerializationArchive dest)
	{
		dest.WriteString(0x0, this.EntryID);
		dest.WriteWString(0x1, this.Subject);
		dest.WriteWString(0x2, this.MessageClass);
		dest.WriteWString(0x3, this.InternetMessageID);
		dest.WriteString(0x4, this.SearchKey);
		dest.WriteString(0x5, this.LongtermEntryIDFromTable);
		dest.WriteInt(0x6, this.MessageFlags);
		dest.WriteString(0x7, this.SentMailEntryID);
		dest.WriteString(0x8, this.LastModificationTime);
		dest.WriteString(0x9, this.MessageDeliveryTime);
		dest.WriteBool(0xa, this.IsFollowUpRequired);
		dest.WriteBool(0xb, this.IsHeader);
		dest.WriteString(0xc, this.ClientSubmitTime);
	}

	/// <summary>
	/// Subject, MessageClass and InternetMessageID are read with ReadWString to match their
	/// WriteWString calls; the other strings use ReadString.
	/// </summary>
	public void Deserialize(ISerializationArchive source)
	{
		this.EntryID = source.ReadString(0);
		this.Subject = source.ReadWString(1);
		this.MessageClass = source.ReadWString(2);
		this.InternetMessageID = source.ReadWString(3);
		this.SearchKey = source.ReadString(4);
		this.LongtermEntryIDFromTable = source.ReadString(5);
		this.MessageFlags = source.ReadInt(6);
		this.SentMailEntryID = source.ReadString(7);
		this.LastModificationTime = source.ReadString(8);
		this.MessageDeliveryTime = source.ReadString(9);
		this.IsFollowUpRequired = source.ReadBool(10);
		this.IsHeader = source.ReadBool(11);
		this.ClientSubmitTime = source.ReadString(12);
	}
}

/// <summary>
/// Store record rebuilt from the archives received by GetMsgStores and TEST1; of its strings, only
/// DisplayName travels as a wide string.
/// </summary>
internal sealed class MapiMsgStore : IArchiveSerializable
{
	private string entryID;
	public string EntryID
	{
		get
		{
			return entryID;
		}
		set
		{
			entryID = value;
		}
	}

	private string mdbProvider;
	public string MdbProvider
	{
		get
		{
			return mdbProvider;
		}
		set
		{
			mdbProvider = value;
		}
	}

	private int supportMask;
	public int SupportMask
	{
		get
		{
			return supportMask;
		}
		set
		{
			supportMask = value;
		}
	}

	private string displayName;
	public string DisplayName
	{
		get
		{
			return displayName;
		}
		set
		{
			displayName = value;
		}
	}

	private bool isDefaultStore;
	public bool IsDefaultStore
	{
		get
		{
			return isDefaultStore;
		}
		set
		{
			isDefaultStore = value;
		}
	}


	public void Serialize(ISerializationArchive dest)
	{
		dest.WriteString(0x0, this.EntryID);
		dest.WriteString(0x1, this.MdbProvider);
		dest.WriteInt(0x2, this.SupportMask);
		dest.WriteWString(0x3, this.DisplayName);
		dest.WriteBool(0x4, this.IsDefaultStore);
	}

	public void Deserialize(ISerializationArchive source)
	{
		this.EntryID = source.ReadString(0);
		this.MdbProvider = source.ReadString(1);
		this.SupportMask = source.ReadInt(2);
		this.DisplayName = source.ReadWString(3);
		this.IsDefaultStore = source.ReadBool(4);
	}
}

/// <summary>
/// Every method follows one pattern: build the request, set its OpCode (0x0 to 0x13 in declaration
/// order), add arguments at indices counting from 0, then send, receive, check the status and read
/// the result. Reply and request are disposed in finally blocks, so both are released on every
/// exit, including a thrown ServerException.
/// </summary>
internal sealed class MapiRpcProxy
{
	private IArchiveTransport transportDevice;
	/// <summary>
	/// One GUID string per proxy instance, created with the object and sent unchanged with every
	/// request. All calls of this object share it, and a new proxy gets a new one.
	/// </summary>
	private string _sessionID = Guid.NewGuid().ToString();

	#region Constructors
	/// <summary>
	/// Rejects a null transport up front, so no request is ever built without a way to send it.
	/// </summary>
	public MapiRpcProxy( IArchiveTransport trprtdevice)
	{
		if( trprtdevice == null)
			throw new ArgumentNullException();
		this.TransportDevice = trprtdevice;
	}

	#endregion

	#region Properties
	/// <summary>
	/// Read afresh by every call, so a transport assigned here is used from the next request on.
	/// </summary>
	public IArchiveTransport TransportDevice
	{
		get
		{
			return transportDevice;
		}
		set
		{
			transportDevice = value;
		}
	}
	#endregion

	/// <summary>
	/// Opcode 0x0 with no arguments; on success it returns the string array stored in reply field
	/// 0x2715.
	/// </summary>
	public List<string> GetProfileNames()
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x0;
				reqt.SessionID = this._sessionID.ToString();
				// Send and Recv carry no request number, so the reply taken by Recv is treated as
				// the answer to this request. The instance lock keeps another call on this object
				// from sending in between.
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					// Status 2 in field 0x2714 marks a failed call. The same reply then carries
					// the exception data, which ServerException.Deserialize reads before the
					// exception is thrown; any other status counts as success.
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
					else
						return resp.ReadStringArray(MsrcArchive.IDX_RESULT);
				}
				finally
				{
					// Disposed in finally, so the reply is released both after a normal return and
					// after the ServerException is thrown.
					resp.Dispose();
				}
			}
			finally
			{
				// The request stays alive until the reply has been handled and is disposed last,
				// even if Send or Recv throws.
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0x1 sends the profile or PST file name at index 0, the PST password at 1 and the
	/// interactive flag at 2; nothing is read back on success.
	/// </summary>
	public void Logon(string ProfileOrPstFileName, string PSTPassword, bool Interactive)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x1;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteString(0x0, ProfileOrPstFileName);
				reqt.WriteString(0x1, PSTPassword);
				reqt.WriteBool(0x2, Interactive);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0x2. The reply holds an array of archives at 0x2715, and each becomes one
	/// MapiMsgStore in the order received; an empty array gives an empty list.
	/// </summary>
	public List<MapiMsgStore> GetMsgStores()
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x2;
				reqt.SessionID = this._sessionID.ToString();
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
					else
					{
						List<MapiMsgStore> res = new List<MapiMsgStore>();
						var archiveList = resp.ReadArchiveArray(MsrcArchive.IDX_RESULT);
						foreach( ISerializationArchive a in archiveList)
						{
							MapiMsgStore x = new MapiMsgStore();
							x.Deserialize(a);
							res.Add(x);
							// Each element archive is disposed once its values are copied into x,
							// separately from resp.
							a.Dispose();
						}
						return res;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0x3 with no arguments and no result; the only outcome visible here is a
	/// ServerException when the reply reports status 2.
	/// </summary>
	public void Initialize()
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x3;
				reqt.SessionID = this._sessionID.ToString();
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0x4, shaped like Initialize: no arguments, nothing returned, and a failure raised as
	/// ServerException.
	/// </summary>
	public void Uninitialize()
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x4;
				reqt.SessionID = this._sessionID.ToString();
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0x5; returns the string array in 0x2715, read the same way as in GetProfileNames.
	/// </summary>
	public List<string> GetMsgStoreErrors()
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x5;
				reqt.SessionID = this._sessionID.ToString();
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
					else
						return resp.ReadStringArray(MsrcArchive.IDX_RESULT);
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0x6 sends no store or folder ID. The count returned in 0x2715 therefore depends on
	/// state held by the other end, such as a selection made by an earlier call.
	/// </summary>
	public int EnumMessages()
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x6;
				reqt.SessionID = this._sessionID.ToString();
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
					else
						return resp.ReadInt(MsrcArchive.IDX_RESULT);
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0x7 with the message EntryID at index 0 as a plain string; nothing is returned.
	/// </summary>
	public void DeleteMessage(string EntryID)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x7;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteString(0x0, EntryID);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0x8 with no arguments, so the parent folder is not named in the request. Each archive
	/// in 0x2715 becomes one MapiFolder.
	/// </summary>
	public List<MapiFolder> GetSubFolders()
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x8;
				reqt.SessionID = this._sessionID.ToString();
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
					else
					{
						List<MapiFolder> res = new List<MapiFolder>();
						var archiveList = resp.ReadArchiveArray(MsrcArchive.IDX_RESULT);
						foreach( ISerializationArchive a in archiveList)
						{
							MapiFolder x = new MapiFolder();
							x.Deserialize(a);
							res.Add(x);
							a.Dispose();
						}
						return res;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0x9 with EntryID at index 0. The result in 0x2715 is read with ReadWString, unlike
	/// the ReadString results of CreateFolder and CreateMessage.
	/// </summary>
	public string GetTransportMessageHeaders(string EntryID)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x9;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteString(0x0, EntryID);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
					else
						return resp.ReadWString(MsrcArchive.IDX_RESULT);
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0xa sends Count at index 0 and returns one MapiMessage per archive that comes back in
	/// 0x2715. The list length is set by the reply, not by Count.
	/// </summary>
	public List<MapiMessage> NextMessages(int Count)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0xa;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteInt(0x0, Count);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
					else
					{
						List<MapiMessage> res = new List<MapiMessage>();
						var archiveList = resp.ReadArchiveArray(MsrcArchive.IDX_RESULT);
						foreach( ISerializationArchive a in archiveList)
						{
							MapiMessage x = new MapiMessage();
							x.Deserialize(a);
							res.Add(x);
							a.Dispose();
						}
						return res;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0xb with the folder EntryID at index 0. There is no result, so a rejected ID shows up
	/// only as a ServerException.
	/// </summary>
	public void SelectFolder(string EntryID)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0xb;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteString(0x0, EntryID);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0xc, the same shape as SelectFolder but taking a store EntryID.
	/// </summary>
	public void SelectMsgStore(string EntryID)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0xc;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteString(0x0, EntryID);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0xd sends the name as a wide string at index 0 and Select at index 1, and returns the
	/// string in reply field 0x2715.
	/// </summary>
	public string CreateFolder(string DisplayName, bool Select)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0xd;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteWString(0x0, DisplayName);
				reqt.WriteBool(0x1, Select);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
					else
						return resp.ReadString(MsrcArchive.IDX_RESULT);
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0xe sends both file names as wide strings, EML at index 0 and MSG at index 1, with
	/// Flags at 2. ConvertMsgToEml uses the same slots with the names swapped, so argument order
	/// matters.
	/// </summary>
	public void ConvertEmlToMsg(string FileNameEML, string FileNameMSG, int Flags)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0xe;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteWString(0x0, FileNameEML);
				reqt.WriteWString(0x1, FileNameMSG);
				reqt.WriteInt(0x2, Flags);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0xf; here index 0 carries the MSG name and index 1 the EML name.
	/// </summary>
	public void ConvertMsgToEml(string FileNameMSG, string FileNameEML, int Flags)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0xf;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteWString(0x0, FileNameMSG);
				reqt.WriteWString(0x1, FileNameEML);
				reqt.WriteInt(0x2, Flags);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0x10 with EntryID at index 0 and Flags at 1. The only value read back is IsPlainText,
	/// a bool in reply field 0x2; on failure the out value is never set because the exception
	/// leaves the method.
	/// </summary>
	public void GetMessageMimeStream(string EntryID, int Flags, out bool IsPlainText)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x10;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteString(0x0, EntryID);
				reqt.WriteInt(0x1, Flags);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
					else
						IsPlainText = resp.ReadBool(0x2);
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	/// <summary>
	/// Opcode 0x11 sends the six date and time parts as shorts at indices 0 to 5 (Day, Month, Year,
	/// Hour, Minute, Second), with Flags at 6, and returns the string in 0x2715. No range checks
	/// are made here, so a Month of 13 is sent as is.
	/// </summary>
	public string CreateMessage( short Day, short Month, short Year, short Hour,
		short Minute, short Second, int Flags)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x11;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteShort(0x0, Day);
				reqt.WriteShort(0x1, Month);
				reqt.WriteShort(0x2, Year);
				reqt.WriteShort(0x3, Hour);
				reqt.WriteShort(0x4, Minute);
				reqt.WriteShort(0x5, Second);
				reqt.WriteInt(0x6, Flags);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
					else
						return resp.ReadString(MsrcArchive.IDX_RESULT);
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}

	#region public MapiMsgStore TEST1()
	/// <summary>
	/// Opcode 0x12. Unlike GetMsgStores, the reply holds a single archive at 0x2715, which is read
	/// into one MapiMsgStore.
	/// </summary>
	public MapiMsgStore TEST1()
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x12;
				reqt.SessionID = this._sessionID.ToString();
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
					else
					{
						MapiMsgStore res = new MapiMsgStore();
						// The nested archive is disposed once Deserialize has copied its fields,
						// before resp is disposed in the outer finally.
						ISerializationArchive a = resp.ReadArchive(MsrcArchive.IDX_RESULT);
						res.Deserialize(a);
						a.Dispose();
						return res;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}
	#endregion

	#region public void TESTException(int code, string message)
	/// <summary>
	/// Opcode 0x13 sends code at index 0 and message as a wide string at index 1. Like the other
	/// void calls, it only throws when the reply has status 2.
	/// </summary>
	public void TESTException(int code, string message)
	{
		// Verhindert, daü sich verschiedene Threads an diesem Objekt versuchen
		// gleichzeitig zu Ñußern. Dies funktioniert nicht, da das Request-Response
		// Paar von Runtime-Anrufen nicht unteilbar ist.
		lock( this)
		{
			MsrcArchive reqt = new MsrcArchive();
			try
			{
				reqt.OpCode = 0x13;
				reqt.SessionID = this._sessionID.ToString();
				reqt.WriteInt(0x0, code);
				reqt.WriteWString(0x1, message);
				TransportDevice.Send(reqt);
				FieldArchive resp = TransportDevice.Recv();
				try
				{
					if( resp.ReadInt(MsrcArchive.IDX_TYPE) == 0x2)
					{
						ServerException e = new ServerException();
						e.Deserialize(resp);
						throw e;
					}
				}
				finally
				{
					resp.Dispose();
				}
			}
			finally
			{
				reqt.Dispose();
			}
		}
	}
	#endregion
}
