/*
 * Holds process-wide constants: the Json.NET settings used to read request bodies, plus nested
 * groups of route, claim, label, token, search, folder-operation, error-key and context-key
 * values. Every member is static readonly, so each value is set once when its type is initialized
 * and is shared by all requests.
 */
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

internal static class JsonConfig
{
    #region Fields
    /// <summary>
    /// Unknown JSON properties raise an error instead of being ignored, property names are
    /// camel-cased, null values are written out, and dates use ISO form and are converted to UTC.
    /// </summary>
    public static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
    {
        Formatting = Formatting.None,
        NullValueHandling = NullValueHandling.Include,
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        MissingMemberHandling = MissingMemberHandling.Error,
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
        DateTimeZoneHandling = DateTimeZoneHandling.Utc
    };
    #endregion

    #region Classes

    public static class CultureSettings
    {
        public static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");
    }

    public static class ApiRoutes
    {
        public static readonly string Endpoint = "api";
        public static readonly string ApiHeaderUrlField = "MS-ApiUrl";
    }

    public static class RalviRioLabels
    {
        /// <summary>
        /// These are fixed braced GUID strings, kept as opaque labels.
        /// </summary>
        public static readonly string ZaldeLioLabel = "{10BCFED2-31D6-4246-B9DB-7CFD206B45E3}";
        public static readonly string RalviRioCloudInstanceLabel = "{F9C027A9-3689-42A2-8E8B-F07E124E72F5}";
        public static readonly string RalviRioRemoteEndpoint = "{4DEFA003-E02E-4CE6-94B7-BBF46A700935}";
    }

    public static class ClaimNames
    {
        public static readonly string ClientUserName = "ClientUserName";
        public static readonly string ClientAccessToken = "ClientAccessToken";
        public static readonly string CloudInstanceId = "CloudInstanceId";
        public static readonly string RemoteEndpoint = "RemoteEndpoint";

    }

    public static class TokenSettings
    {
        public static readonly int MinLifeTime = 10;
        public static readonly int ReferenceTokenLength = 20;
        public static readonly int TransientTokenLength = 16;
    }

    public static class SearchSettings
    {
        public static readonly int SearchResultCacheExpiration = 5;
    }

    public static class FolderOperations
    {
        public static readonly string Move = "move";
        public static readonly string Delete = "delete";
        public static readonly string DeleteItems = "delete_items";
    }

    public static class ApiErrorKeys
    {
        #region Constants
        /// <summary>
        /// These are the names of entries in an error payload. The casing is mixed, and only
        /// serverStackTrace starts in lower case, so each key must be matched exactly as written.
        /// </summary>
        public static readonly string ApiErrorCodeKey = "ErrorCode";
        public static readonly string ApiErrorMessageKey = "Message";
        public static readonly string ServerStackTraceKey = "serverStackTrace";
        public static readonly string DelayedBySeconds = "DelayedBySeconds";
        #endregion
    }

    public static class ContextKeys
    {
        /// <summary>
        /// FolderService passes the requested subPath to AutoMapper under this key when it maps a
        /// folder tree.
        /// </summary>
        public static readonly string BasePath = "basePath";
    }

    public static class CloudKeys
    {
        public static readonly string CloudInstanceId = "cloudInstanceId";
    }
    #endregion
}
