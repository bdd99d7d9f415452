/*
 * Presents a ServerConnection as an IServerContext. Explicit interface members forward each
 * property, and the SMTP mapping call, to the wrapped connection; Service maps to its Intf member.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Types;
using RalviRio.Core;

internal sealed class RpcProfileAdapter : IServerContext
{
	private ServerConnection _rpcClient;

	ProductType IServerContext.ProductType
	{
		get
		{
			return _rpcClient.ProductType;
		}
	}

	EnvironmentInfo IServerContext.ServerEnvironmentInfo
	{
		get
		{
			return _rpcClient.ServerEnvironmentInfo;
		}
	}

	bool IServerContext.IsLocal
	{
		get
		{
			return _rpcClient.IsLocal;
		}
	}

	string IServerContext.UserName
	{
		get
		{
			return _rpcClient.UserName;
		}
	}

	IStoreService IServerContext.Service
	{
		get
		{
			return _rpcClient.Intf;
		}
	}

	GlobalPropertyStore IServerContext.GlobalProperties
	{
		get
		{
			return _rpcClient.GlobalProperties;
		}
	}

	/// <summary>
	/// This adapter never provides a mailbox cache, so callers must handle a null value.
	/// </summary>
	MailboxCache IServerContext.MailboxCache
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// A null connection is rejected here, so none of the forwarding members can fail on a null
	/// field.
	/// </summary>
	public RpcProfileAdapter(ServerConnection rpcClient)
	{
		if (rpcClient == null)
		{
			throw new ArgumentNullException("rpcClient");
		}
		_rpcClient = rpcClient;
	}

	Dictionary<string, string> IServerContext.UserPrimarySmtpMappingDictByUserName()
	{
		return _rpcClient.UserPrimarySmtpMappingDictByUserName();
	}
}
