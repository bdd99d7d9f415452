using System.IO;
using Newtonsoft.Json;

/// <summary>
/// A Google service account's JSON key file (as the Google Cloud console downloads it): the PEM private key, the
/// account's e-mail address and the key's ID, which the profile editors show as the certificate thumbprint.
/// </summary>
internal sealed class ServiceAccountConfig
{
    [JsonProperty("private_key")]
    public string PrivateKey { get; set; }

    [JsonProperty("client_email")]
    public string ClientEmail { get; set; }

    [JsonProperty("private_key_id")]
    public string CertificateThumbPrint { get; set; }

    /// <summary>
    /// Reads the key file; throws when it is no service account key (no private key or address).
    /// </summary>
    public static ServiceAccountConfig LoadFromFile(string path)
    {
        var config = JsonConvert.DeserializeObject<ServiceAccountConfig>(File.ReadAllText(path));
        if (config == null || string.IsNullOrEmpty(config.PrivateKey) || string.IsNullOrEmpty(config.ClientEmail))
            throw new InvalidDataException("The file is no Google service account key.");
        return config;
    }
}
