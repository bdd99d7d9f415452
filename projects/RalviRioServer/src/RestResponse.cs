using System;
using System.Collections.Generic;
using System.IO;

using RalviRio.Core;
using Newtonsoft.Json;

#region RestResponse

/// <summary>
/// Wraps a request received by the integrated RalviRio HTTPS server into a
/// generic class.
/// </summary>
internal sealed class HttpRequestInfo : IDisposable {
    private MSMemoryStream _postData;

    private string _resourceIdentifier;

    private string[] _resourcePath;

    public string HttpMethod { get; set; }

    public string RestResourceIdentifier {
        get {
            return _resourceIdentifier;
        }

        set {
            if (_resourceIdentifier != value) {
                _resourceIdentifier = value;
                _resourcePath = StringNormalizer.SafeSplit(value, '/');
            }
        }
    }

    public System.Collections.Specialized.NameValueCollection Headers { get; set; }

    public System.Collections.Specialized.NameValueCollection QueryParameters { get; set; }

    /// <summary>
    /// Gets or sets an optional stream with POST data.
    /// </summary>
    /// <remarks>
    /// <p>
    /// The request will own and dispose the input stream.
    /// </p>
    /// </remarks>
    public MSMemoryStream PostData {
        get {
            return _postData;
        }

        set {
            _postData = value;
        }
    }

    public System.Net.IPEndPoint RemoteEndPoint { get; set; }

    public string UserAgent { get; set; }

    public string BasicUserName { get; set; }

    public string BasicPassword { get; set; }

    public string RemoteIdentitySid { get; set; }

    /// <summary>
    /// Gets or sets the hostname of the client making the request, for
    /// example, "PC123.example.com".
    /// </summary>
    /// <remarks>
    /// <p>
    /// This value comes from a client-provided request header. This may or
    /// may not be an accurate DNS hostname, it is just a client-provided
    /// display value.
    /// </p>
    /// </remarks>
    public string ClientHostname { get; set; }

    /// <summary>
    /// The resource path (all parts of the REST resource identifier).
    /// </summary>
    public string[] ResourcePath {
        get {
            return _resourcePath;
        }
    }

    public void Dispose()
    {
        if (PostData != null)
        {
            PostData.Dispose();
        }
    }
}

/// <summary>
/// Contains the result of a REST resource query.
/// </summary>
internal sealed class ApiResponse : IDisposable
{
    private Dictionary<string, string> _headers;

    private MSMemoryStream _bodyStream;

    /// <summary>
    /// Gets or sets the HTTP return code for the request being handled.
    /// </summary>
    /// <remarks>
    /// Defaults to 200 (HTTP Request OK).
    /// </remarks>
    public int HttpReturnCode { get; set; }

    public Dictionary<string, string> Headers
    {
        get
        {
            return this._headers;
        }
    }

    /// <summary>
    /// Gets or sets the content type of the request result.
    /// </summary>
    /// <remarks>
    /// <p>
    /// Defaults to ContentTypeJson.
    /// </p>
    /// </remarks>
    public string ContentType { get; set; }

    public MSMemoryStream BodyStream
    {
        get
        {
            return this._bodyStream;
        }
    }

    public bool FileDownload { get; set; }

    public string FileName { get; set; }

    public bool ResourceIsCacheable { get; set; }

    /// <summary>
    /// HTTP redirect
    /// </summary>
    public string RedirectTo { get; set; }

    public ApiResponse()
    {
        this._headers = new Dictionary<string, string>();
        this._bodyStream = new MSMemoryStream();
        this.HttpReturnCode = 200;
        this.ContentType = ContentTypeJson;
        this.FileDownload = false;
    }

    /// <summary>
    /// Returns a successful response with the specified object as the
    /// response contents, encoded in JSON with content type ContentTypeJson.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the object to serialize into the body.
    /// </typeparam>
    /// <param name="jsonObject">
    /// The object to serialize into the body.
    /// </param>
    /// <returns>
    /// The request result instance.
    /// </returns>
    public static ApiResponse JsonResponse<T>(T jsonObject) where T : class
    {
        ApiResponse ret = new ApiResponse();
        JsonHelper.WriteToStream<T>(ret.BodyStream, jsonObject);
        ret.BodyStream.Seek(0, SeekOrigin.Begin);
        return ret;
    }

    /// <summary>
    /// Returns a response with the specified HTTP status code and
    /// content, encoded in JSON with content type ContentTypeJson.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the object to serialize into the body.
    /// </typeparam>
    /// <param name="httpReturnCode">
    /// The HTTP status code to set for the request.
    /// </param>
    /// <param name="jsonObject">
    /// The object to serialize into the body.
    /// </param>
    /// <returns>
    /// The request result instance.
    /// </returns>
    public static ApiResponse JsonResponse<T>(int httpReturnCode, T jsonObject) where T : class
    {
        ApiResponse ret = new ApiResponse() {
            HttpReturnCode = httpReturnCode,
        };

        JsonHelper.WriteToStream<T>(ret.BodyStream, jsonObject);
        ret.BodyStream.Seek(0, SeekOrigin.Begin);
        return ret;
    }

    public static readonly string ContentTypeJson = "application/json";

    public void Dispose()
    {
        DisposeHelper.DisposeAndNull(ref this._bodyStream);
    }
}

/// <summary>
/// Thrown whenever a REST resource cannot be resolved to a handler or a
/// handler can't process a request.
/// </summary>
internal sealed class HttpStatusException : System.Exception
{
    /// <summary>
    /// Gets or sets the HTTP status code to return inside the error page and
    /// from the REST query.
    /// </summary>
    public int HTTPStatusCode { get; set; }

    /// <summary>
    /// Creates a new instance of the HttpStatusException class.
    /// </summary>
    /// <param name="httpStatusCode">
    /// The HTTP Status Code to return to the client.
    /// </param>
    /// <param name="message">
    /// The exception message.
    /// </param>
    public HttpStatusException(int httpStatusCode, string message)
        : base(message)
	{
        this.HTTPStatusCode = httpStatusCode;
	}
}
#endregion

#region JsonData classes

/// <summary>
/// Contains information about a single folder in a message list.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class FolderRoot
{
    /// <summary>
    /// The identifier of the folder.
    /// </summary>
    [JsonProperty("id_folder")]
    public string Identifier { get; set; }

    /// <summary>
    /// The identifier of the message list.
    /// </summary>
    [JsonProperty("id_messageList", NullValueHandling = NullValueHandling.Ignore)]
    public string MessageListIdentifier { get; set; }

    /// <summary>
    /// List of sub folders.
    /// </summary>
    [JsonProperty("subFolders")]
    public List<FolderItem> SubFolders { get; } = new List<FolderItem>();
}

/// <summary>
/// Contains information about a folder in a message list.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class FolderItem : IComparable<FolderItem>
{
    /// <summary>
    /// Identifier of the folder.
    /// </summary>
    [JsonProperty("id_folder")]
    public string Identifier { get; set; }

    /// <summary>
    /// Identifier of the matching message list.
    /// </summary>
    [JsonProperty("id_messageList")]
    public string MessageListIdentifier { get; set; }

    /// <summary>
    /// The display name of the folder.
    /// </summary>
    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    /// <summary>
    /// Full path of the folder, including ancestor folders.
    /// </summary>
    [JsonProperty("fullPath")]
    public string FullPath { get; set; }

    /// <summary>
    /// Whether this folder has any child folders.
    /// </summary>
    [JsonProperty("hasChildFolders")]
    public bool HasChildFolders { get; set; }

    public int CompareTo(FolderItem other)
    {
        return String.Compare(this.FullPath, other.FullPath, StringComparison.CurrentCultureIgnoreCase);
    }
}

/// <summary>
/// Contains information about a single folder tree.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class FolderTreeDto
{
    /// <summary>
    /// Identifier of the folder tree.
    /// </summary>
    [JsonProperty("id_folderTree")]
    public string Identifier { get; set; }

    /// <summary>
    /// Display name of the folder tree.
    /// </summary>
    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    /// <summary>
    /// The folders.
    /// </summary>
    [JsonProperty("folders")]
    public List<FolderTreeNode2> Folders { get; } = new List<FolderTreeNode2>();
}

/// <summary>
/// Summary information about a folder tree.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class FolderTreeSummary
{
    [JsonProperty("id_folderTree")]
    public string FolderTreeIdentifier { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("personal")]
    public bool Personal { get; set; }

    [JsonProperty("hasFolders")]
    public bool HasFolders { get; set; }

    public FolderTreeSummary(string folderTreeIdentifier, string displayName, bool hasFolders, bool personal)
    {
        this.FolderTreeIdentifier = folderTreeIdentifier;
        this.DisplayName = displayName;
        this.HasFolders = hasFolders;
        this.Personal = personal;
    }
}

/// <summary>
/// Object carrying a mail address.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class MailAddressDto
{
    /// <summary>
    /// The display name.
    /// </summary>
    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    /// <summary>
    /// The mail address proper.
    /// </summary>
    [JsonProperty("emailAddress")]
    public string EmailAddress { get; set; }
}

/// <summary>
/// Session identifier and anti-XSRF token.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class SessionInfo
{
    [JsonProperty("sessionId")]
    public string SessionId { get; set; }

    [JsonProperty("antiXsrfToken")]
    public string AntiXsrfToken { get; set; }
}

/// <summary>
/// Object carrying an exception error message.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class ErrorResponse2
{
    /// <summary>
    /// The error message.
    /// </summary>
    [JsonProperty("message")]
    public string Message { get; set; }

    public ErrorResponse2(string message)
    {
        this.Message = message;
    }
}

/// <summary>
/// Contains information about a folder in a folder tree. A collection of
/// sub folders can be attached.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class FolderTreeNode2 : IComparable<FolderTreeNode2> {
    /// <summary>
    /// Identifier of the folder.
    /// </summary>
    [JsonProperty("id_folder")]
    public string Identifier { get; set; }

    /// <summary>
    /// Identifier of the matching message list.
    /// </summary>
    [JsonProperty("id_messageList")]
    public string MessageListIdentifier { get; set; }

    /// <summary>
    /// The display name of the folder.
    /// </summary>
    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    /// <summary>
    /// Full path of the folder, including ancestor folders.
    /// </summary>
    [JsonProperty("fullPath")]
    public string FullPath { get; set; }

    /// <summary>
    /// List of sub folders.
    /// </summary>
    [JsonProperty("folders")]
    public List<FolderTreeNode2> SubFolders { get; } = new List<FolderTreeNode2>();

    public int CompareTo(FolderTreeNode2 other) {
        return string.Compare(FullPath, other.FullPath, StringComparison.CurrentCultureIgnoreCase);
    }
}

/// <summary>
/// Object holding a name and its value.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class NameValuePair
{
    /// <summary>
    /// The name.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// The value.
    /// </summary>
    [JsonProperty("value")]
    public string Value { get; set; }
}
#endregion

#region Extension class
internal static class MailAddressMapper
{
    public static MailAddressDto[] BuildArrayFromIMailAddressArray(RalviRio.Common.Mail.IMailAddress[] addresses)
    {
        if (addresses == null)
        {
            return null;
        }

        MailAddressDto[] ret = new MailAddressDto[addresses.Length];
        int i = 0;

        foreach (var ma in addresses)
        {
            ret[i] = new MailAddressDto()
            {
                DisplayName = ma.DisplayName,
                EmailAddress = ma.EmailAddress,
            };

            i++;
        }

        return ret;
    }
}
#endregion
