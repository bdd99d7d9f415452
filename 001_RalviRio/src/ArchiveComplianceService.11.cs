using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Threading.Tasks;
using Duende.IdentityModel.Client;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost
{
  private async Task<(bool success, string upn)> AuthenticateOpenIDOffice365(AuthenticationSession3 session, string idToken, InstanceLease handle, AuthSettings.AuthEnvironment environment, string authorizationCode)
  {
    try
    {
      // Validate ID Token
      if (!VerifyIDToken(session, idToken, out Claim[] claims)) return (false, null);

      // Get AccessToken
      using (HttpClient httpClient = new HttpClient())
      {
        Office365Credentials credentials;
        if (!TryGetOffice365Credentials(handle, out credentials, environment)) throw new InvalidOperationException("Microsoft 365 credentials are missing.");

        SecurityTokenDescriptor securityTokenDescriptor = new SecurityTokenDescriptor
        {
          Issuer = credentials.ApplicationId,
          Audience = session.DiscoveryDocumentResponse.TokenEndpoint,
          Subject = new ClaimsIdentity(new Claim[]{
            new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("D")),
            new Claim(JwtRegisteredClaimNames.Sub, credentials.ApplicationId),
          }),
          Expires = DateTime.UtcNow.AddMinutes(10), // The assertion will only be valid for an additional 10 minutes.
          NotBefore = DateTime.UtcNow,
          SigningCredentials = new X509SigningCredentials(credentials.Certificate, SecurityAlgorithms.RsaSha256),
        };

        string redirectUrlGlobalPropertyName = AuthSettings.GetRedirectUrlGlobalPropertyName(environment);
        TokenRequest tokenRequest = new TokenRequest
        {
          ClientCredentialStyle = ClientCredentialStyle.PostBody,
          Address = session.DiscoveryDocumentResponse.TokenEndpoint,
          ClientId = credentials.ApplicationId,
          ClientAssertion = new ClientAssertion
          {
            Type = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer",
            Value = new JwtSecurityTokenHandler().CreateEncodedJwt(securityTokenDescriptor),
          },
          GrantType = "authorization_code",
          Parameters = new Parameters(new Dictionary<string, string>
          {
            { "redirect_uri", handle.Instance.Properties[redirectUrlGlobalPropertyName] },
            { "code", authorizationCode },
          }),
          Method = HttpMethod.Post,
        };

        TokenResponse tokenResponse = await httpClient.RequestTokenAsync(tokenRequest);
        if (tokenResponse.IsError)
        {
          Logger.Error($"OpenID Connect failed requesting the access token. Error: {tokenResponse.Error}: {tokenResponse.ErrorDescription}.");
          if (tokenResponse.Exception != null)
          {
            Logger.ExceptionInContext("RalviRioServiceFoundation", tokenResponse.Exception, "AuthenticateOpenIDOffice365", 8678);
          }

          return (false, null);
        }

        // Check that the subject from the user info matches the subject received from the ID token
        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenResponse.AccessToken);
        string subject = claims.FirstOrDefault(x => x.Type == ClaimTypes.NameIdentifier).Value;
        if (!await AuthenticateOpenIDOffice365_CheckSubject(httpClient, session, subject)) return (false, null);

        // Obtain UPN from Microsoft Graph
        return await AuthenticateOpenIDOffice365_GetUPN(httpClient, session, environment);
      }
    }
    catch (Exception ex)
    {
      Logger.ExceptionInContext("RalviRioServiceFoundation", ex, "AuthenticateOpenIDOffice365", 8695);
      return (false, null);
    }
  }
  private async Task<bool> AuthenticateOpenIDOffice365_CheckSubject(HttpClient client, AuthenticationSession3 session, string subject)
  {
    using (Stream responseStream = await (await client.GetAsync(session.DiscoveryDocumentResponse.UserInfoEndpoint)).EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
    using (StreamReader responseStreamReader = new StreamReader(responseStream))
    {
      OpenIdSubject userInfo = JsonConvert.DeserializeObject<OpenIdSubject>(responseStreamReader.ReadToEnd(), OpenIDJsonSerializerSettings);
      if (userInfo.Subject != subject) return HandleOpenIDAuthenticationError("OpenID Connect authentication failed. Subject mismatch between ID token and user info.", session, null);
      return true;
    }
  }
  private async Task<(bool success, string upn)> AuthenticateOpenIDOffice365_GetUPN(HttpClient client, AuthenticationSession3 session, AuthSettings.AuthEnvironment environment)
  {
    using (Stream responseStream = await (await client.GetAsync(AuthSettings.GetGraphApiUserInfoEndpoint(environment))).EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
    using (StreamReader responseStreamReader = new StreamReader(responseStream))
    {
      Office365Principal userInfo400 = JsonConvert.DeserializeObject<Office365Principal>(responseStreamReader.ReadToEnd(), OpenIDJsonSerializerSettings);
      if (string.IsNullOrEmpty(userInfo400.UserPrincipalName))
      {
        return (HandleOpenIDAuthenticationError("OpenID Connect authentication failed. UPN for the authenticated user is not retrievable.", session, null), null);
      }

      return (true, userInfo400.UserPrincipalName);
    }
  }

  private static class NativeMethods
  {
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool GetDiskFreeSpaceEx(string drive, out long freeBytesForUser, out long totalBytes, out long freeBytes);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
    internal static extern int GetDriveType(string drive); // returns 2 for a removable device, 3 for an internal hard disk drive
  }

  private enum UserNameFormat
  {
    Unknown = 0,
    UserPrincipalName = 1,
    UserPrincipalNameLocalPart = 2,
    Custom = 3,
  }
}
