/*
 * Collects telemetry from registered providers into one JSON document, stamped with a time, a
 * format version of 5 and a salted SHA-1 checksum of the data. Gather builds the compact JSON and
 * caches it; Save and SendToServer then write or upload that cached text, and both throw if Gather
 * has not run. Generation fails unless a ProductTelemetry is registered under the key "ralvirio".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.IO;
using System.Text.RegularExpressions;

sealed class
TelemetryCollector
{
    static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
    {
        NullValueHandling = NullValueHandling.Ignore,
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
    };

    private Dictionary<string, ITelemetryProvider> telemetries = new Dictionary<string, ITelemetryProvider>();

    public const int Interval = 7;
    const string Salt = "SALT_PLACEHOLDER";

    public TelemetryCollector(Dictionary<string, ITelemetryProvider> telemetries = null)
    {
        this.Register(telemetries);
    }

    private static string GenerateSalt()
    {
        // The suffix is the salt followed by 32 hexadecimal digits running from 0 to f twice.
        return Salt + String.Join("", Enumerable.Range(0, 32)
                                                .Select(x =>
            Convert.ToString(x % 16, 16)));
    }

    public static string CreateHash(string data)
    {
        // Uses the same salt and trailing "5" as the checksum, but hashes the UTF-8 bytes of data.
        data = data + GenerateSalt() + 5.ToString();
        return PasswordHasher.GetSHA1HashHex(Encoding.UTF8.GetBytes(data));
    }

    private static string CreateChecksum(object data)
    {
        // To allow changes to the formatting of the JSON, we remove any characters except letters
        // and numbers from the JSON string before calculating the checksum.
        string s = JsonConvert.SerializeObject(data, Formatting.None, jsonSerializerSettings);
        s = Regex.Replace(s, "[^A-Za-z0-9]", "");
        s = s + GenerateSalt() + 5.ToString();

        // After the regex only ASCII letters and digits remain, so ASCII encoding loses nothing.
        return PasswordHasher.GetSHA1HashHex(Encoding.ASCII.GetBytes(s));
    }

    public void
    Register(Dictionary<string, ITelemetryProvider> telemetries)
    {
        if (telemetries != null)
        {
            foreach (var pair in telemetries)
                this.Register(pair.Key, pair.Value);
        }
    }

    public void
    Register(string key, ITelemetryProvider telemetry)
    {
        // The key "time" is reserved because GenerateCurrentJSON stores the timestamp under it,
        // and a duplicate key throws instead of replacing a provider.
        if (telemetries.ContainsKey(key) || key == "time")
        {
            throw new ArgumentException("This key is already registered", "key");
        }

        telemetries.Add(key, telemetry);
    }

    private string GenerateCurrentJSON(DateTime dataTime, bool humanReadable)
    {
        var data = new Dictionary<string, object>();
        data["time"] = dataTime;

        bool containsMSTelemetry = false;

        foreach (var pair in telemetries)
        {
            if (pair.Value is ProductTelemetry && pair.Key == "ralvirio")
                containsMSTelemetry = true;

            // Each provider is queried here, every time the JSON is generated.
            data[pair.Key] = pair.Value.GetTelemetry();
        }

        if (!containsMSTelemetry)
            throw new Exception("MSTelemetry must always be part of the telemetry and must have key 'ralvirio'.");

        var rootdata = new Dictionary<string, object>();
        rootdata["version"] = 5;
        // The checksum covers only the inner data dictionary, not the version field.
        rootdata["checksum"] = CreateChecksum(data);
        rootdata["data"] = data;

        return JsonConvert.SerializeObject(rootdata, humanReadable ? Formatting.Indented : Formatting.None, jsonSerializerSettings);
    }

    /// <summary>
    /// Produces indented output at the current time and leaves the cached text used by Save and
    /// SendToServer unchanged.
    /// </summary>
    public string GenerateCurrentJSON()
    {
        return GenerateCurrentJSON(DateTime.UtcNow, true);
    }

    private string json;
    public void Gather(DateTime dataTime)
    {
        json = GenerateCurrentJSON(dataTime, false);
    }

    public void Save(string filename)
    {
        if (json == null)
            throw new Exception("No data gathered!");

        File.WriteAllText(filename, json);
    }

    public void SendToServer()
    {
        if (json == null)
            throw new Exception("No data gathered!");

        TelemetryUploader.SendTelemetry(json);
    }
}
