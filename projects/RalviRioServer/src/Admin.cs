using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using RalviRio.Core;

[JsonObject(MemberSerialization.OptIn)]
internal sealed class UsageReport
{
	/// <summary>
	/// Gets or sets the product key this application license status info was created for.
	/// </summary>
	[JsonProperty("productKey")]
	public string ProductKey { get; set; }

	/// <summary>
	/// Gets or sets the product version this application license status info was created for.
	/// </summary>
	[JsonProperty("productVersion")]
	public string ProductVersion { get; set; }

	/// <summary>
	/// Gets the UTC timestamp at which this application license status info was generated.
	/// </summary>
	[JsonProperty("timestamp")]
	public DateTime Timestamp { get; set; }

	/// <summary>
	/// Gets the name of the machine that generated the application license status info.
	/// </summary>
	[JsonProperty("machineName")]
	public string MachineName { get; set; }

	/// <summary>
	/// Gets the configured number of instances.
	/// </summary>
	[JsonProperty("configuredInstances")]
	public int ConfiguredInstances { get; set; }

	/// <summary>
	/// Gets the configured number of instance hosts.
	/// </summary>
	[JsonProperty("configuredInstanceHosts")]
	public int ConfiguredInstanceHosts { get; set; }

	/// <summary>
	/// Gets the configured number of client access servers.
	/// </summary>
	[JsonProperty("configuredClientAccessServers")]
	public int ConfiguredClientAccessServers { get; set; }

	/// <summary>
	/// Gets information about instance
	/// </summary>
	[JsonProperty("instanceData")]
	public List<InstanceUsage> InstanceData { get; set; }

	public static UsageReport FromSignedString(string licenseString)
	{
		int indexLineEnd = licenseString.IndexOf("\r\n");
		string signature = licenseString.Substring(0, indexLineEnd);
		string data = licenseString.Substring(indexLineEnd).Trim('\r', '\n');
		return JsonConvert.DeserializeObject<UsageReport>(data);
	}

	public string ToSignedString()
	{
		string data = JsonConvert.SerializeObject(this);
		string signature = CreateSignatureHash(data);
		return signature + "\r\n" + data;
	}

	public static bool Verify(string licenseString)
	{
		int indexLineEnd = licenseString.IndexOf("\r\n");
		string signature = licenseString.Substring(0, indexLineEnd);
		string data = licenseString.Substring(indexLineEnd).Trim('\r', '\n');
		return CreateSignatureHash(data) == signature;
	}

	private static string CreateSignatureHash(string data)
	{
		var bytes = Encoding.UTF8.GetBytes(data);
		const string key = "PLACEHOLDERxBASE64xSIGNINGxKEY00";
		using (var hmac = new HMACSHA1(Convert.FromBase64String(key)))
		{
			return Convert.ToBase64String(hmac.ComputeHash(bytes));
		}
	}
}

[JsonObject(MemberSerialization.OptIn)]
internal sealed class InstanceUsage
{
	/// <summary>
	/// Gets or sets the unique ID of the instance.
	/// </summary>
	[JsonProperty("id")]
	public string Id { get; set; }

	/// <summary>
	/// Gets or sets the number of licenses used the instance.
	/// </summary>
	[JsonProperty("usedLicenseCount")]
	public int? UsedLicenseCount { get; set; }

	/// <summary>
	/// Gets or sets the number of users that used RalviRio during the last year.
	/// </summary>
	[JsonProperty("activeUserCount")]
	public int? ActiveUserCount { get; set; }
}

[JsonObject(MemberSerialization.OptIn)]
internal sealed class LicenseResponse
{
	/// <summary>
	/// Gets or sets if the licensing operation was successful.
	/// </summary>
	[JsonProperty("succeeded")]
	public bool Succeeded { get; set; }

	/// <summary>
	/// Gets or sets the error message if the licensing information could not be provided.
	/// </summary>
	[JsonProperty("errorMessage")]
	public string ErrorMessage { get; set; }

	/// <summary>
	/// Gets or sets a string to be added to the license file.
	/// </summary>
	[JsonProperty("licenseString")]
	public string LicenseString { get; set; }
}

internal sealed class RemoteStorageClient
{
	private IManagementServer _storageServer;
	private string _instanceID;
	private RemoteClientInfo _remoteInfo;
	private MSBinaryString _sessionID;

	private SessionContext _proxy;

	public RemoteStorageClient(IManagementServer storageServer, string instanceID, RemoteClientInfo remoteInfo, MSBinaryString sessionID)
	{
		if (storageServer == null)
		{
			throw new ArgumentNullException("storageServer");
		}
		if (remoteInfo == null)
		{
			throw new ArgumentNullException("remoteInfo");
		}
		if (sessionID.Length == 0)
		{
			throw new ArgumentOutOfRangeException("sessionID");
		}

		_storageServer = storageServer;
		_instanceID = instanceID;
		_remoteInfo = remoteInfo;
		_sessionID = sessionID;

		_proxy = new ApiServiceAdapter(new ApiServiceAdapter.DispatchHandler(Dispatch));
	}

	public SessionContext Proxy
	{
		get { return _proxy; }
	}

	private Stream Dispatch(string method, Stream requestStream)
	{
		return _storageServer.Invoke(_instanceID, _remoteInfo, _sessionID, method, (MSMemoryStream)requestStream);
	}
}
