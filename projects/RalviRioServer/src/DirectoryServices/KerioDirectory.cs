/*
 * The Kerio Connect directory backend DirectoryServiceRouter names (DirectoryExporter), on the
 * in-tree Kerio Admin API client (AdminApiClient), with what that client lacks:
 * the JSON-RPC 2.0 transport (JsonRpcClient, HTTPS POST, the session's X-Token header) and the
 * domain/user records. Settings (plainest form, beside the existing public.ldap.kerio.auth.imap.*):
 * public.ldap.kerio.server, .userName, .password, .ignoreSslPolicyErrors, .groups (comma-separated
 * group names: only their members; none: every enabled user).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RalviRio.Common.Types;

/// <summary>
/// Exports Kerio Connect users and groups by logging in through AdminApiClient, walking every
/// domain and mapping each user and group into directory entries. JsonRpcClient is the transport:
/// each Invoke posts one JSON-RPC 2.0 call with a rising id, reusing one cookie jar and the extra
/// headers so a logged-in session persists across calls. KerioUser turns one JSON user record into
/// typed values. DirectoryExporter's Login checks the settings and hands back a logged-in client,
/// disposing it itself when login fails.
/// </summary>
internal sealed class JsonRpcClient : IDisposable
{
    readonly string _url;
    readonly int _timeout;
    readonly RemoteCertificateValidationCallback _certificateValidation;
    /// <summary>
    /// One cookie container shared by every request, so cookies set by the server at login go out
    /// with later calls.
    /// </summary>
    readonly CookieContainer _cookies = new CookieContainer();
    /// <summary>
    /// Request id counter, incremented before each call, so the first call carries id 1.
    /// </summary>
    int _id;

    /// <param name="timeout">milliseconds; 0: the default (100 s)</param>
    public JsonRpcClient(string url, int timeout, RemoteCertificateValidationCallback certificateValidation)
    {
        _url = url;
        _timeout = timeout;
        _certificateValidation = certificateValidation;
    }

    /// <summary>
    /// Copied onto each request's headers at send time, so a header added here affects every later
    /// call.
    /// </summary>
    public Dictionary<string, string> AddtlHttpRequestHeaders { get; } = new Dictionary<string, string>();

    /// <summary>Calls method with params; its result, or an Exception with the server's error message.</summary>
    public JToken Invoke(string method, JObject parameters)
    {
        var call = new JObject { ["jsonrpc"] = "2.0", ["id"] = ++_id, ["method"] = method };
        if (parameters != null)
        {
            call["params"] = parameters;
        }
        var request = (HttpWebRequest)WebRequest.Create(_url);
        request.Method = "POST";
        request.ContentType = "application/json-rpc; charset=UTF-8";
        request.Accept = "application/json-rpc";
        request.CookieContainer = _cookies;
        request.ServerCertificateValidationCallback = _certificateValidation;
        // A timeout of 0 or less leaves the request's default in place.
        if (_timeout > 0)
        {
            request.Timeout = _timeout;
        }
        foreach (var header in AddtlHttpRequestHeaders)
        {
            request.Headers[header.Key] = header.Value;
        }
        byte[] body = Encoding.UTF8.GetBytes(call.ToString(Formatting.None));
        using (Stream s = request.GetRequestStream())
        {
            s.Write(body, 0, body.Length);
        }
        JObject response;
        using (var r = (HttpWebResponse)request.GetResponse())
        using (var reader = new StreamReader(r.GetResponseStream(), Encoding.UTF8))
        {
            response = JObject.Parse(reader.ReadToEnd());
        }
        // A JSON-RPC error object throws with its message, or with the whole error serialized when
        // it has no message.
        if (response["error"] is JObject error)
        {
            throw new Exception((string)error["message"] ?? error.ToString(Formatting.None));
        }
        // The result token is returned as it stands and is null when the answer has no result
        // field.
        return response["result"];
    }

    public void Dispose()
    {
    }
}

internal sealed class KerioDomain
{
    public string Id { get; set; }
    public string Name { get; set; }
    public List<string> Aliases { get; } = new List<string>();
}

internal sealed class KerioUser
{
    public KerioUser(JObject item)
    {
        LoginName = (string)item["loginName"];
        // A record without an isEnabled field counts as enabled.
        IsEnabled = (bool?)item["isEnabled"] ?? true;
        FullName = StringNormalizer.Normalize((string)item["fullName"]);
        // Each address may arrive as an object with a value field or as a plain string; entries
        // that yield null are dropped.
        EmailAddresses = (item["emailAddresses"] as JArray ?? new JArray())
            .Select(a => a.Type == JTokenType.Object ? (string)a["value"] : (string)a).Where(a => a != null).ToList();
        // Groups follow the same rule, reading the name field of object entries.
        Groups = (item["userGroups"] as JArray ?? new JArray())
            .Select(g => g.Type == JTokenType.Object ? (string)g["name"] : (string)g).Where(g => g != null).ToList();
    }

    public string LoginName { get; }
    public bool IsEnabled { get; }
    public string FullName { get; }
    public List<string> EmailAddresses { get; }
    public List<string> Groups { get; }
}

internal static class DirectoryExporter
{
    public static List<DirectoryUser> GetUserList(PropertyBag prop)
    {
        // Group names from the setting; an empty or missing setting means no group filter.
        var groups = new List<string>(StringNormalizer.SafeSplit(prop["public.ldap.kerio.groups"] ?? string.Empty, ','));
        var result = new List<DirectoryUser>();
        using (AdminApiClient client = Login(prop))
        {
            foreach (KerioDomain domain in client.GetDomains())
            {
                foreach (KerioUser user in client.GetUsers(domain.Id))
                {
                    // Disabled users are always skipped; with a filter, a user needs at least one
                    // group whose name equals a listed name exactly, case included.
                    if (!user.IsEnabled || (groups.Count > 0 && !user.Groups.Any(g => groups.Contains(g))))
                    {
                        continue;
                    }
                    // loginName@domain in lower case is both the user name and the first SMTP
                    // address.
                    string userName = (user.LoginName + "@" + domain.Name).ToLowerInvariant();
                    var addresses = new List<string> { userName };
                    // Addresses without '@' get the domain appended; each is lowercased and added
                    // once.
                    foreach (string address in user.EmailAddresses.Select(a => a.Contains("@") ? a : a + "@" + domain.Name))
                    {
                        if (!addresses.Contains(address.ToLowerInvariant()))
                        {
                            addresses.Add(address.ToLowerInvariant());
                        }
                    }
                    result.Add(new DirectoryUser { UserName = userName, FullName = user.FullName, SmtpAddresses = addresses.ToArray() });
                }
            }
            // Logout runs only when the export finishes; an exception skips it, and the using
            // block still disposes the client.
            client.Logout();
        }
        return result;
    }

    public static DirectoryGroup[] GetGroups(PropertyBag prop)
    {
        var result = new List<DirectoryGroup>();
        using (AdminApiClient client = Login(prop))
        {
            foreach (KerioDomain domain in client.GetDomains())
            {
                foreach (KeyValuePair<string, string> group in client.GetGroups(domain.Id))
                {
                    result.Add(new DirectoryGroup(group.Key, group.Value, null));
                }
            }
            client.Logout();
        }
        // Groups from all domains are sorted together with DirectoryGroup's own ordering.
        result.Sort();
        return result.ToArray();
    }

    static AdminApiClient Login(PropertyBag prop)
    {
        string server = prop["public.ldap.kerio.server"];
        string userName = prop["public.ldap.kerio.userName"];
        string password = prop.ReadPassword("public.ldap.kerio.password");
        // Server, account and password are checked before any connection is made.
        if (server == null || userName == null || password == null)
        {
            throw new Exception(SR.LdapSettingsIncomplete);
        }
        // A missing ignoreSslPolicyErrors setting means false.
        var client = new AdminApiClient(server, prop.ReadBoolean("public.ldap.kerio.ignoreSslPolicyErrors") ?? false);
        try
        {
            client.Login(userName, password);
            return client;
        }
        catch
        {
            // On a failed login the client is disposed here, since the caller never receives it.
            client.Dispose();
            throw;
        }
    }
}
