/*
 * What GoogleWorkspaceDirectory uses of Google's Admin SDK Directory API:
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

/// <summary>
/// Holds the constants and JSON shapes a Google Workspace directory client needs: the two read-only
/// Admin SDK Directory scopes, the API and token endpoints, and Newtonsoft.Json classes for the
/// users, groups and group-members list pages and for an error answer. Each list response carries
/// one page of items plus nextPageToken, the token that names the next page to request. No member
/// here does any I/O; they only name endpoints and map JSON fields to properties.
/// </summary>
static class GoogleScopes
{
    /// <summary>
    /// Both scopes are read-only, so a token granted with them can list users and groups but not
    /// change them.
    /// </summary>
    public const string AdminDirectoryUser = "https://www.googleapis.com/auth/admin.directory.user.readonly";
    public const string AdminDirectoryGroup = "https://www.googleapis.com/auth/admin.directory.group.readonly";
}

static class GoogleApiUrls
{
    /// <summary>
    /// BaseUrl is only the host root as a Uri, while the string constants below are full absolute
    /// endpoints.
    /// </summary>
    public static readonly Uri BaseUrl = new Uri("https://admin.googleapis.com/");
    public const string AdminDirectoryUser = "https://admin.googleapis.com/admin/directory/v1/users";
    public const string AdminDirectoryGroup = "https://admin.googleapis.com/admin/directory/v1/groups";
    /// <summary>
    /// {0} is a composite-format placeholder, so this must go through string.Format with the
    /// group's key before it is a usable URL.
    /// </summary>
    public const string AdminDirectoryGroupMember = "https://admin.googleapis.com/admin/directory/v1/groups/{0}/members";
    /// <summary>
    /// The OAuth 2.0 token endpoint that the signed service-account assertion is posted to in
    /// exchange for an access token.
    /// </summary>
    public const string Token = "https://oauth2.googleapis.com/token";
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
    /// <summary>
    /// Kept as a string, matching its JSON form; it must be parsed before any arithmetic.
    /// </summary>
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
    /// <summary>
    /// Maps the body of an API error answer, shaped as an "error" object holding a numeric code and
    /// a message.
    /// </summary>
    public sealed class ErrorBody
    {
        [JsonProperty("code")] public int Code { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }

    [JsonProperty("error")] public ErrorBody Error { get; set; }
}
