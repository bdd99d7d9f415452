/*
 * Reads single values from a request's query string and headers, turns a JSON body into a model
 * using the shared JsonConfig settings, and builds error replies. The Try methods wrap the Get
 * methods and treat a null or empty result as not found. Problems with the body surface as
 * ApiException with ApiErrorCode.BadRequest.
 */
using RalviRio.Common.Interfaces;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using RalviRio.RestApi.Common;


/// <summary>
/// Extension Class for System.Net.HttpRequestMessage
/// </summary>
internal static class RequestExtensions
{
    #region Methods
    /// <summary>
    /// Tries to get a value from the query string.
    /// </summary>
    /// <param name="request">HttpRequestMessage</param>
    /// <param name="key">Specifies the key to search for.</param>
    /// <param name="value">Contains the value if found or an empty string.</param>
    /// <returns>Whether the value for the given key was found.</returns>
    public static bool TryGetQueryString(this HttpRequestMessage request, string key, out string value)
    {
        value = request.GetQueryString(key);

        // An empty value counts as missing, because GetQueryString already returns null for it, so
        // a query such as ?name= gives false with value set to null.
        return !string.IsNullOrEmpty(value);
    }

    /// <summary>
    /// Gets a value from the query string.
    /// </summary>
    /// <param name="request">HttpRequestMessage</param>
    /// <param name="key">Specifies the key to search for.</param>
    /// <returns>The value with the specified key or null if it does not exist.</returns>
    public static string GetQueryString(this HttpRequestMessage request, string key)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var queryStrings = request.GetQueryNameValuePairs();

        if (queryStrings == null)
        {
            return null;
        }

        // Keys are matched without regard to case, so ?Archive=x matches the key archive. If no
        // key matches, FirstOrDefault yields a default pair whose Value is null. If a key is
        // repeated, only its first occurrence is used.
        var value = queryStrings.FirstOrDefault(kv => string.Compare(kv.Key, key, true) == 0);

        if (string.IsNullOrEmpty(value.Value))
        {
            return null;
        }

        return value.Value;
    }

    public static bool TryGetHeader(this HttpRequestMessage request, string key, out string value)
    {
        value = request.GetHeader(key);

        return !string.IsNullOrEmpty(value);
    }

    public static string GetHeader(this HttpRequestMessage request, string key)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        if (!request.Headers.TryGetValues(key, out var headers))
        {
            return null;
        }

        // A header sent with several values returns only its first value.
        return headers.First();
    }

    /// <summary>
    /// Deserializes the Body of a POST Request
    /// </summary>
    /// <typeparam name="T">Type of the Object</typeparam>
    public static async Task<T> ParsePostBody<T>(this HttpRequestMessage request, bool allowEmpty) where T : class
    {
        var content = await request.Content.ReadAsStringAsync();

        if (string.IsNullOrWhiteSpace(content))
        {
            if (allowEmpty)
            {
                // Because T is constrained to a class, default(T) is null, so a caller that passes
                // allowEmpty must handle a null model.
                return default(T);
            }
            else
            {
                throw new ApiException(SR.BodyEmpty, ApiErrorCode.BadRequest);
            }
        }

        T result = null;
        // Any failure to deserialize becomes a BadRequest carrying SR.BodyInvalid. Since the
        // settings use MissingMemberHandling.Error, this includes a body with a property the model
        // lacks, as well as malformed JSON. A body that is the literal null passes and returns
        // null.
        try
        {
            result = JsonConvert.DeserializeObject<T>(content, JsonConfig.JsonSerializerSettings);
        }
        catch
        {
            throw new ApiException(SR.BodyInvalid, ApiErrorCode.BadRequest);
        }

        return result;
    }

    /// <summary>
    /// Create Response in case of an Exception - WWW-Authenticate Header added in case of an unauthorized request
    /// </summary>
    public static HttpResponseMessage CreateRestApiErrorResponse(this HttpRequestMessage request, HttpStatusCode statusCode, HttpError error)
    {
        var response = request.CreateErrorResponse(statusCode, error);

        // Only 401 replies get a WWW-Authenticate header with the Bearer scheme; replies with any
        // other status pass through unchanged.
        if (statusCode == HttpStatusCode.Unauthorized)
        {
            response.Headers.WwwAuthenticate.Add(new AuthenticationHeaderValue("Bearer"));
        }

        return response;
    }
    #endregion
}
