/*
 * What GoogleWorkspaceDirectory uses of Google's Admin SDK Directory API (written from its calls):
 * the service-account token (OAuth 2.0 JWT bearer grant, RFC 7523, signed RS256 with the service
 * account's key: the PEM private key of the JSON key file the client imports, or a base64 PKCS#12
 * file with its password, "notasecret" unless given), the scopes and URLs, and the JSON shapes of the users/groups/members lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class GoogleScopes
{
    public const string AdminDirectoryUser = "https://www.googleapis.com/auth/admin.directory.user.readonly";
    public const string AdminDirectoryGroup = "https://www.googleapis.com/auth/admin.directory.group.readonly";
}

static class GoogleApiUrls
{
    public static readonly Uri BaseUrl = new Uri("https://admin.googleapis.com/");
    public const string AdminDirectoryUser = "https://admin.googleapis.com/admin/directory/v1/users";
    public const string AdminDirectoryGroup = "https://admin.googleapis.com/admin/directory/v1/groups";
    public const string AdminDirectoryGroupMember = "https://admin.googleapis.com/admin/directory/v1/groups/{0}/members";
    public const string Token = "https://oauth2.googleapis.com/token";
}

/// <summary>An access token for a service account acting as a principal (domain-wide delegation).</summary>
sealed class ServiceAccountToken
{
    readonly string _serviceAccountEmailAddress;
    readonly string _principalName;

    public ServiceAccountToken(string serviceAccountEmailAddress, string principalName)
    {
        _serviceAccountEmailAddress = serviceAccountEmailAddress;
        _principalName = principalName;
    }

    public List<string> Scope { get; } = new List<string>();
    public string Token { get; private set; }
    public string TokenType { get; private set; }
    public bool Authorized => Token != null;

    /// <summary>Signs the grant with the key and trades it for an access token; false when Google refuses.</summary>
    public bool AuthorizeServiceAccount(string privateKey, string privateKeyPassword)
    {
        long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        var claims = new JObject
        {
            ["iss"] = _serviceAccountEmailAddress,
            ["scope"] = string.Join(" ", Scope),
            ["aud"] = GoogleApiUrls.Token,
            ["iat"] = now,
            ["exp"] = now + 3600,
        };
        if (_principalName != null)
        {
            claims["sub"] = _principalName;
        }
        string unsigned = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(claims.ToString(Formatting.None)));
        byte[] signature;
        using (RSA rsa = LoadKey(privateKey, privateKeyPassword))
        {
            signature = rsa.SignData(Encoding.ASCII.GetBytes(unsigned), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        var request = (HttpWebRequest)WebRequest.Create(GoogleApiUrls.Token);
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        byte[] body = Encoding.ASCII.GetBytes("grant_type=" + Uri.EscapeDataString("urn:ietf:params:oauth:grant-type:jwt-bearer") + "&assertion=" + unsigned + "." + Base64Url(signature));
        using (Stream s = request.GetRequestStream())
        {
            s.Write(body, 0, body.Length);
        }
        try
        {
            using (var response = WebRequestHelper.GetResponseWithTimeout(request))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var token = JObject.Parse(reader.ReadToEnd());
                Token = (string)token["access_token"];
                TokenType = (string)token["token_type"] ?? "Bearer";
            }
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse r && (int)r.StatusCode >= 400 && (int)r.StatusCode < 500)
        {
            Logger.Exception("Google service account authorization refused", ex);
            Token = null;
        }
        return Authorized;
    }

    static RSA LoadKey(string privateKey, string password)
    {
        if (privateKey.Contains("-----BEGIN"))
        {
            using (var reader = new StringReader(privateKey))
            {
                object pem = new Org.BouncyCastle.OpenSsl.PemReader(reader).ReadObject();
                var key = pem as Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair;
                var rsa = RSA.Create();
                rsa.ImportParameters(Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(
                    (Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)(key != null ? key.Private : pem)));
                return rsa;
            }
        }
        var cert = new X509Certificate2(Convert.FromBase64String(privateKey), password ?? "notasecret", X509KeyStorageFlags.Exportable);
        return cert.GetRSAPrivateKey();
    }

    static string Base64Url(byte[] data)
    {
        return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}

static class WebRequestHelper
{
    /// <summary>The request's response, or a WebException with status Timeout when none came within the request's Timeout.</summary>
    public static WebResponse GetResponseWithTimeout(HttpWebRequest request)
    {
        IAsyncResult result = request.BeginGetResponse(null, null);
        if (!result.AsyncWaitHandle.WaitOne(request.Timeout == Timeout.Infinite ? Timeout.Infinite : request.Timeout))
        {
            request.Abort();
            throw new WebException("The request timed out.", WebExceptionStatus.Timeout);
        }
        return request.EndGetResponse(result);
    }
}

sealed class GoogleUserName
{
    [JsonProperty("fullName")] public string FullName { get; set; }
}

sealed class GoogleUserEmail
{
    [JsonProperty("address")] public string Address { get; set; }
}

sealed class GoogleUser
{
    [JsonProperty("id")] public string Id { get; set; }
    [JsonProperty("primaryEmail")] public string PrimaryEmail { get; set; }
    [JsonProperty("name")] public GoogleUserName Name { get; set; }
    [JsonProperty("emails")] public List<GoogleUserEmail> Emails { get; set; }
    [JsonProperty("aliases")] public List<string> Aliases { get; set; }
    [JsonProperty("nonEditableAliases")] public List<string> NonEditableAliases { get; set; }
}

sealed class GoogleGroup
{
    [JsonProperty("id")] public string Id { get; set; }
    [JsonProperty("email")] public string Email { get; set; }
    [JsonProperty("name")] public string Name { get; set; }
    [JsonProperty("description")] public string Description { get; set; }
    [JsonProperty("directMembersCount")] public string DirectMembersCount { get; set; }
}

sealed class GoogleMember
{
    [JsonProperty("id")] public string Id { get; set; }
    [JsonProperty("type")] public string Type { get; set; }
}

sealed class UsersResponse
{
    [JsonProperty("users")] public List<GoogleUser> Users { get; set; }
    [JsonProperty("nextPageToken")] public string NextPageToken { get; set; }
}

sealed class GroupsResponse
{
    [JsonProperty("groups")] public List<GoogleGroup> Groups { get; set; }
    [JsonProperty("nextPageToken")] public string NextPageToken { get; set; }
}

sealed class GroupMembersResponse
{
    [JsonProperty("members")] public List<GoogleMember> Members { get; set; }
    [JsonProperty("nextPageToken")] public string NextPageToken { get; set; }
}

sealed class ErrorResponse
{
    public sealed class ErrorBody
    {
        [JsonProperty("code")] public int Code { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }

    [JsonProperty("error")] public ErrorBody Error { get; set; }
}
