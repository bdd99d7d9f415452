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

/// <summary>The OAuth scope of Gmail (IMAP access).</summary>
internal static class GoogleScope
{
    public const string MailBox = "https://mail.google.com/";
}

/// <summary>Google's consent page for an installed application: scope, redirect URI, login hint, client ID.</summary>
internal static class GoogleAuthUrls
{
    public const string LoginInstalledAppRedirect = "https://accounts.google.com/o/oauth2/v2/auth?response_type=code&access_type=offline&prompt=consent&scope={0}&redirect_uri={1}&login_hint={2}&client_id={3}";
}

/// <summary>
/// A Google OAuth 2.0 access token for Gmail (IMAP) or the Admin SDK: for a service account acting as a principal
/// (domain-wide delegation: JWT bearer grant, RFC 7523, signed RS256 with the account's key: the PEM private key of
/// its JSON key file, or a base64 PKCS#12 file with its password, "notasecret" unless given), from a refresh token,
/// or from the authorization code of an installed application's consent. The server's directory calls it
/// ServiceAccountToken. The program's own installed-application registration is GoogleAppCredentials.
/// </summary>
internal sealed class GoogleOAuthClient
{
    readonly string _serviceAccountEmailAddress;
    readonly string _principalName;

    public GoogleOAuthClient(string serviceAccountEmailAddress, string principalName)
    {
        _serviceAccountEmailAddress = serviceAccountEmailAddress;
        _principalName = principalName;
    }

    public List<string> Scope { get; } = new List<string>();
    public string Token { get; private set; }
    public string TokenType { get; private set; }
    public bool Authorized => Token != null;

    private const string TokenUrl = "https://oauth2.googleapis.com/token";

    /// <summary>The installed application's client ID (the program's registration at Google).</summary>
    public static string ClientID => GoogleAppCredentials.ClientID;

    public static string ClientSecret => GoogleAppCredentials.ClientSecret;

    /// <summary>The refresh token an installed application's consent gave (AuthorizeInstalledApplication).</summary>
    public string RefreshToken { get; private set; }

    /// <summary>Trades a refresh token for an access token (the client ID is the one given when created); false when Google refuses.</summary>
    public bool AuthorizeWithRefreshToken(string refreshToken, string clientSecret)
    {
        return RequestToken("grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(refreshToken ?? string.Empty)
            + "&client_id=" + Uri.EscapeDataString(_serviceAccountEmailAddress ?? string.Empty)
            + "&client_secret=" + Uri.EscapeDataString(clientSecret ?? string.Empty));
    }

    /// <summary>Trades the consent's authorization code for an access and a refresh token; false when Google refuses.</summary>
    public bool AuthorizeInstalledApplication(string clientSecret, string authorizationCode, string redirectUri)
    {
        return RequestToken("grant_type=authorization_code&code=" + Uri.EscapeDataString(authorizationCode ?? string.Empty)
            + "&client_id=" + Uri.EscapeDataString(_serviceAccountEmailAddress ?? string.Empty)
            + "&client_secret=" + Uri.EscapeDataString(clientSecret ?? string.Empty)
            + "&redirect_uri=" + Uri.EscapeDataString(redirectUri ?? string.Empty));
    }

    /// <summary>The SASL XOAUTH2 initial response for IMAP: the user and the bearer token.</summary>
    public string BuildImapToken(string userName)
    {
        return "user=" + userName + "\x01auth=" + (TokenType ?? "Bearer") + " " + Token + "\x01\x01";
    }

    /// <summary>Signs the grant with the key and trades it for an access token; false when Google refuses.</summary>
    public bool AuthorizeServiceAccount(string privateKey, string privateKeyPassword)
    {
        long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        var claims = new JObject
        {
            ["iss"] = _serviceAccountEmailAddress,
            ["scope"] = string.Join(" ", Scope),
            ["aud"] = TokenUrl,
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

        return RequestToken("grant_type=" + Uri.EscapeDataString("urn:ietf:params:oauth:grant-type:jwt-bearer") + "&assertion=" + unsigned + "." + Base64Url(signature));
    }

    /// <summary>Posts the grant to Google's token endpoint and keeps the tokens it answers with.</summary>
    bool RequestToken(string form)
    {
        var request = (HttpWebRequest)WebRequest.Create(TokenUrl);
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        byte[] body = Encoding.ASCII.GetBytes(form);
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
                RefreshToken = (string)token["refresh_token"] ?? RefreshToken;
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

internal static class WebRequestHelper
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

