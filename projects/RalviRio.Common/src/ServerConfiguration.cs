/*
 * The server's settings, kept as JSON in config\RalviRioServer.json beside the program: the data
 * directory, the end points and their certificate, the audit log, the VSS writer, Let's Encrypt,
 * network shares and safe mode. Instance reads the file once; Save writes the current settings back.
 * A missing file gives the defaults (no data directory, the RPC end point enabled).
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using RalviRio.Common.IO;
using RalviRio.Common.Types;
using RalviRio.Core;

/// <summary>
/// OptIn means only the members marked JsonProperty are read and written, under the names given.
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
public sealed class ServerConfiguration
{
    /// <summary>
    /// Guards the lazy load, so concurrent first calls to Instance read the file once and share one
    /// object.
    /// </summary>
    private static readonly object InstanceLock = new object();
    private static ServerConfiguration instance;

    /// <summary>
    /// Loaded on first use and never reset by this class. Later edits to the file are not picked
    /// up, and Save writes this object without reloading it.
    /// </summary>
    public static ServerConfiguration Instance
    {
        get
        {
            lock (InstanceLock)
            {
                if (instance == null)
                {
                    instance = Load(FilePath);
                }
                return instance;
            }
        }
    }

    public static string FilePath
    {
        // Built from MSEnv.AppDir on every call, inside the config subfolder.
        get { return Path.Combine(MSEnv.AppDir, "config", "RalviRioServer.json"); }
    }

    private static ServerConfiguration Load(string path)
    {
        // PopulateObject fills an instance that already holds the initializer defaults, so any key
        // missing from the file keeps its default value.
        ServerConfiguration configuration = new ServerConfiguration();
        if (File.Exists(path))
        {
            JsonConvert.PopulateObject(File.ReadAllText(path), configuration);
        }
        return configuration;
    }

    public void Save()
    {
        // Creates the config folder when it is missing. The whole file is then overwritten with
        // indented JSON of every opted-in member, defaults included.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
    }

    [JsonProperty("dataDirectory")]
    public string DataDirectory { get; set; }

    [JsonProperty("installUser")]
    public string InstallUser { get; set; }

    [JsonProperty("safeMode")]
    public bool SafeMode { get; set; }

    [JsonProperty("auditLogType")]
    public AuditLogType AuditLogType { get; set; } = AuditLogType.FileSystem;

    [JsonProperty("tlsCertificateThumbprint")]
    public string TlsCertificateThumbprint { get; set; }

    /// <summary>
    /// Only this end point starts enabled, on port 8473. The others default to disabled, each with
    /// its own port.
    /// </summary>
    [JsonProperty("endpointFastRpc")]
    public EndpointConfiguration EndpointFastRpc { get; set; } = new EndpointConfiguration(true, 8473);

    [JsonProperty("endpointHttps")]
    public EndpointConfiguration EndpointHttps { get; set; } = new EndpointConfiguration(false, 443);

    [JsonProperty("endpointApiViaHttps")]
    public EndpointConfiguration EndpointApiViaHttps { get; set; } = new EndpointConfiguration(false, 8474);

    [JsonProperty("endpointImap")]
    public EndpointConfiguration EndpointImap { get; set; } = new EndpointConfiguration(false, 143);

    [JsonProperty("endpointImaps")]
    public EndpointConfiguration EndpointImaps { get; set; } = new EndpointConfiguration(false, 993);

    [JsonProperty("endpointLetsEncryptHTTP01Challenge")]
    public EndpointConfiguration EndpointLetsEncryptHTTP01Challenge { get; set; } = new EndpointConfiguration(false, 80);

    [JsonProperty("imapServerConnectionDebugLogEnabled")]
    public bool ImapServerConnectionDebugLogEnabled { get; set; }

    /// <summary>
    /// Nullable, so a JSON null leaves it null rather than false, and readers must handle three
    /// states.
    /// </summary>
    [JsonProperty("vssWriterEnabled")]
    public bool? VssWriterEnabled { get; set; } = false;

    [JsonProperty("vssWriterExcludeIndexes")]
    public bool VssWriterExcludeIndexes { get; set; }

    /// <summary>
    /// Null by default; it stays null while the file has no networkShares key.
    /// </summary>
    [JsonProperty("networkShares")]
    public List<NetworkShareProvider> NetworkShares { get; set; }

    [JsonProperty("letsEncryptEnabled")]
    public bool LetsEncryptEnabled { get; set; }

    [JsonProperty("letsEncryptEmailAddress")]
    public string LetsEncryptEmailAddress { get; set; }

    [JsonProperty("letsEncryptHostname")]
    public string LetsEncryptHostname { get; set; }

    /// <summary>
    /// Json.NET stores byte arrays as base64 strings. Production and staging each keep their own
    /// account key.
    /// </summary>
    [JsonProperty("letsEncryptAccountPrivateKeyProduction")]
    public byte[] LetsEncryptAccountPrivateKeyProduction { get; set; }

    [JsonProperty("letsEncryptAccountPrivateKeyStaging")]
    public byte[] LetsEncryptAccountPrivateKeyStaging { get; set; }
}
