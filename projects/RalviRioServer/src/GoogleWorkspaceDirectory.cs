/*
 * Reads users, groups and group memberships from the Google Workspace Admin Directory API over
 * HTTP GET with a service-account token. Login must run first: it builds the token with the group
 * and user directory scopes, and every request sends that token's type and value. GetGroups and
 * GetUsers page lazily through the listing endpoints, and GetMembers walks a group and its nested
 * groups to collect user ids. All requests go through RequestJsonObject and share one connection
 * group named by a per-instance GUID, whose pooled connections Dispose closes. Request failures
 * are rethrown as exceptions that carry the API's JSON error text where it can be read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using RalviRio.Storage.DirectoryServices;
using Newtonsoft.Json;

/// <summary>
/// Represents a client that is able to retrieve user and group information
/// via the Google Workspace API.
/// </summary>
sealed class GoogleWorkspaceDirectory : IDisposable
{
    /// <summary>
    /// Random per-instance name, so this client's requests share pooled connections that Dispose
    /// can close without touching other connection groups to the same host. It is set to null once
    /// disposed, which makes a second Dispose do nothing.
    /// </summary>
    private string _connectionGroupName = Guid.NewGuid().ToString();
    /// <summary>
    /// Set by Login. GetGroups and GetUsers read its Authorized flag and RequestJsonObject reads
    /// its token type and value, so Login has to be called before any of them.
    /// </summary>
    private ServiceAccountToken _token;
    private Dictionary<string, List<string>> _groupCache;

    /// <summary>
    /// Authenticates using provided Google Workspace credentials
    /// </summary>
    public void Login(string serviceAccountEmailAddress, string principalName, string privateKey, string privateKeyPassword = null)
    {
        // Both directory scopes are requested up front so one token covers the user, group and
        // member calls.
        _token = new ServiceAccountToken(serviceAccountEmailAddress, principalName);
        _token.Scope.Add(GoogleScopes.AdminDirectoryGroup);
        _token.Scope.Add(GoogleScopes.AdminDirectoryUser);

        // The private key signs the authorization, with an optional password for the key. A false
        // result throws, but _token stays assigned and unauthorized, so a later GetGroups or
        // GetUsers fails with the no-token error.
        if (!_token.AuthorizeServiceAccount(privateKey, privateKeyPassword))
        {
            throw new Exception(StringResources.GoogleAppsLoginFailed);
        }
    }

    /// <summary>
    /// Collects the user ids of a group, including users of nested groups at any depth, into the
    /// caller's set, which may already hold ids and is only added to. It returns true as soon as
    /// any visited group lists a member of type CUSTOMER, and the set then holds only what was
    /// gathered up to that point. The visited-group set is new for each call.
    /// </summary>
    public bool GetMembers(string groupId, HashSet<string> members)
    {
        var groupsDone = new HashSet<string>();
        return InternalGetMembers(groupId, groupsDone, members);
    }

    /// <summary>
    /// Reads every page of one group's members before descending. User ids go into members, and
    /// group ids not yet in groupsDone are queued. After the last page, each queued group is walked
    /// recursively with the same groupsDone, so each nested group is queued at most once per
    /// GetMembers call and a cycle of groups ends. Example: group A lists user u1 and group B, and
    /// B lists u2. A adds u1 and queues B, then B adds u2, giving {u1, u2} and false.
    /// </summary>
    private bool InternalGetMembers(string groupId, HashSet<string> groupsDone, HashSet<string> members)
    {
        var nestedGroups = new List<string>();
        // Empty for the first request, so InitQueryString sends no pageToken. The loop ends when a
        // page comes back without a next token.
        var nextPageToken = "";

        do
        {
            // Member pages ask for at most 200 entries.
            var queryString = InitQueryString(200, nextPageToken);

            try
            {
                var page = RequestJsonObject<GroupMembersResponse>(string.Format(GoogleApiUrls.AdminDirectoryGroupMember, groupId), queryString);
                if (page.Members != null)
                {
                    foreach (var member in page.Members)
                    {
                        // Type strings are compared case-sensitively against the upper-case
                        // values. Members of any other type are skipped.
                        if (member.Type == "GROUP")
                        {
                            // HashSet.Add returns false for an id already seen in this walk, which
                            // keeps a group from being queued twice.
                            if (groupsDone.Add(member.Id))
                            {
                                nestedGroups.Add(member.Id);
                            }
                        }
                        if (member.Type == "USER")
                        {
                            members.Add(member.Id);
                        }
                        // A CUSTOMER member ends the whole walk at once. True is returned through
                        // every level of recursion, and no further pages or nested groups are
                        // read.
                        if (member.Type == "CUSTOMER")
                        {
                            return true;
                        }
                    }
                }
                nextPageToken = page.NextPageToken;
            }
            catch (System.Net.WebException ex)
            {
                // A WebException carries the HTTP error response, whose JSON body supplies the
                // message. The original exception is kept as the inner exception.
                ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
                throw new Exception(StringResources.GoogleAppsGetMembersFailed(GetJsonErrorMessage(ex.Response)), ex);
            }
            catch (Exception ex)
            {
                // Any other failure inside the try, including one raised while walking a page, is
                // wrapped the same way using the formatted exception text.
                ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
                throw new Exception(StringResources.GoogleAppsGetMembersFailed(ExceptionHelper.Format(ex)), ex);
            }
        } while (!string.IsNullOrEmpty(nextPageToken));

        // Nested groups are walked only after all pages of this group have been read, so the
        // paging loop and the recursion do not interleave.
        foreach (string nestedGroup in nestedGroups)
        {
            if (InternalGetMembers(nestedGroup, groupsDone, members))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Iterator method, so nothing runs until the caller starts enumerating, not even the
    /// authorization check. Each further page is requested only after the caller has consumed the
    /// previous one. Groups come sorted by email ascending, 200 per page, for the token's own
    /// customer (my_customer), optionally limited to one domain.
    /// </summary>
    public IEnumerable<GoogleGroup> GetGroups(string domainName = null)
    {
        if (!_token.Authorized)
        {
            throw new Exception(StringResources.GoogleAppsNoToken);
        }

        var nextPageToken = "";

        do
        {
            var queryString = InitQueryString(200, nextPageToken);
            queryString.Add("customer", "my_customer");
            if (!string.IsNullOrEmpty(domainName))
            {
                queryString.Add("domain", domainName);
            }
            queryString.Add("orderBy", "email");
            queryString.Add("sortOrder", "ASCENDING");

            // The request sits in its own try and the results are yielded outside it, because C#
            // does not allow yield return inside a try block that has a catch clause.
            GroupsResponse page;
            try
            {
                page = RequestJsonObject<GroupsResponse>(GoogleApiUrls.AdminDirectoryGroup, queryString);
            }
            catch (System.Net.WebException ex)
            {
                ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
                throw new Exception(StringResources.GoogleAppsGetGroupsFailed(GetJsonErrorMessage(ex.Response)), ex);
            }
            catch (Exception ex)
            {
                ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
                throw new Exception(StringResources.GoogleAppsGetGroupsFailed(ExceptionHelper.Format(ex)), ex);
            }

            // RequestJsonObject returns null for an empty body. The null-conditional then ends
            // paging, and that page yields nothing.
            nextPageToken = page?.NextPageToken;

            if (page?.Groups != null)
            {
                foreach (var group in page.Groups)
                {
                    yield return group;
                }
            }
        } while (!string.IsNullOrEmpty(nextPageToken));
    }

    private void AddToGroupCache(string itemId, string groupId)
    {
        if (itemId == null)
        {
            return;
        }

        if (!_groupCache.ContainsKey(itemId))
        {
            _groupCache.Add(itemId, new List<string>());
        }

        _groupCache.TryGetValue(itemId, out var groupList);

        if (groupList.IndexOf(groupId) == -1)
        {
            groupList.Add(groupId);
        }
    }

    /// <summary>
    /// Same lazy paging and authorization check as GetGroups, but with 500 users per page. Failures
    /// are wrapped with the get-users message.
    /// </summary>
    public IEnumerable<GoogleUser> GetUsers(string domainName = null)
    {
        if (!_token.Authorized)
        {
            throw new Exception(StringResources.GoogleAppsNoToken);
        }

        _groupCache = new Dictionary<string, List<string>>();
        var nextPageToken = "";
        do
        {
            var queryString = InitQueryString(500, nextPageToken);
            queryString.Add("customer", "my_customer");
            if (!string.IsNullOrEmpty(domainName))
            {
                queryString.Add("domain", domainName);
            }
            queryString.Add("orderBy", "email");
            queryString.Add("sortOrder", "ASCENDING");

            UsersResponse page;
            try
            {
                page = RequestJsonObject<UsersResponse>(GoogleApiUrls.AdminDirectoryUser, queryString);
            }
            catch (System.Net.WebException ex)
            {
                ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
                throw new Exception(StringResources.GoogleAppsGetUsersFailed(GetJsonErrorMessage(ex.Response)), ex);
            }
            catch (Exception ex)
            {
                ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
                throw new Exception(StringResources.GoogleAppsGetUsersFailed(ExceptionHelper.Format(ex)), ex);
            }

            nextPageToken = page?.NextPageToken;

            if (page?.Users != null)
            {
                foreach (var user in page.Users)
                {
                    yield return user;
                }
            }
        } while (!string.IsNullOrEmpty(nextPageToken));
    }

    /// <summary>
    /// Closes the connections of this instance's connection group on the service point for the API
    /// base URL, skipping a missing service point. It then clears the name so a repeated Dispose
    /// does nothing.
    /// </summary>
    public void Dispose()
    {
        if (_connectionGroupName != null)
        {
            var servicePoint = System.Net.ServicePointManager.FindServicePoint(GoogleApiUrls.BaseUrl, null);
            if (servicePoint != null)
            {
                servicePoint.CloseConnectionGroup(_connectionGroupName);
            }

            _connectionGroupName = null;
        }
    }

    /// <summary>
    /// Prepares the query string, which is passed as GET parameters with each request to the Google Workspace web API.
    /// </summary>
    /// <param name="maxResults">Maximum number of results this query should return.</param>
    /// <param name="nextPageToken">Value of page token that was returned by previous request.</param>
    private NameValueCollection InitQueryString(int maxResults, string nextPageToken)
    {
        // ParseQueryString on an empty string gives an empty collection whose ToString URL-encodes
        // the pairs and joins them with &, e.g. maxResults=200&pageToken=abc.
        var queryString = HttpUtility.ParseQueryString(string.Empty);
        queryString.Add("maxResults", maxResults.ToString());
        if (!string.IsNullOrEmpty(nextPageToken))
        {
            queryString.Add("pageToken", nextPageToken);
        }
        return queryString;
    }

    /// <summary>
    /// Reads the Google Workspace API response stream, deserializes it to
    /// an ErrorResponse object and returns its user readable error message.
    /// </summary>
    private static string GetJsonErrorMessage(System.Net.WebResponse response)
    {
        // Any failure while reading or parsing, including a body without an error object, becomes
        // the parsing-failed message instead of an exception. This way the caller still throws its
        // own wrapping exception.
        try
        {
            // A WebException without a response, such as one from a failed connection, gets the
            // unknown-error text.
            if (response == null)
            {
                return StringResources.GoogleAppsUnknownError;
            }

            using (var responseStream = response.GetResponseStream())
            {
                var streamReader = new StreamReader(responseStream);
                var buffer = streamReader.ReadToEnd();
                // The raw body is logged before parsing, so it is kept even when deserialization
                // fails.
                Logger.Error("Call to Google Workspace API failed. JSON error response: $", buffer);

                var serializer = new JsonSerializer();
                // Unknown JSON members are ignored, and only Error.Message is read.
                serializer.MissingMemberHandling = MissingMemberHandling.Ignore;

                var error = serializer.Deserialize<ErrorResponse>(new JsonTextReader(new StringReader(buffer)));
                return error.Error.Message;
            }
        }
        catch (Exception ex)
        {
            return StringResources.GoogleAppsErrorMessageParsingFailed(ExceptionHelper.Format(ex));
        }
    }

    /// <summary>
    /// Utility method for reading JSON object from input stream.
    /// </summary>
    public T RequestJsonObject<T>(string uri, NameValueCollection queryString)
        where T : class
    {
        // Any query already in uri is kept, and the collection's encoded pairs are appended after
        // it.
        var builder = new UriBuilder(uri);
        if (queryString != null && queryString.Count > 0)
        {
            builder.Query += (string.IsNullOrEmpty(builder.Query) ? "" : "&") + queryString.ToString();
        }

        var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(builder.Uri);

        // A null Proxy makes the request connect directly, without any default proxy settings.
        request.Proxy = null;

        // Built from the token's type and value, e.g. type Bearer and value abc123 give
        // "Authorization: Bearer abc123".
        request.Headers.Add(string.Format("Authorization: {0} {1}", _token.TokenType, _token.Token));
        // Ties the connection to this instance's group so Dispose can close it.
        request.ConnectionGroupName = _connectionGroupName;
        request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2)";
        request.Method = "GET";

        // Both the response and its stream are disposed after the body is read.
        using (var response = WebRequestHelper.GetResponseWithTimeout(request))
        using (var responseStream = response.GetResponseStream())
        {
            var streamReader = new StreamReader(responseStream);
            var jsonSerializer = new JsonSerializer();
            jsonSerializer.Formatting = Newtonsoft.Json.Formatting.Indented;
            jsonSerializer.MissingMemberHandling = MissingMemberHandling.Ignore;

            // The whole body is read into a string first, so an empty body can be returned as null
            // instead of being passed to the deserializer.
            var buffer = streamReader.ReadToEnd();

            if (string.IsNullOrEmpty(buffer))
            {
                return null;
            }

            return jsonSerializer.Deserialize<T>(new JsonTextReader(new StringReader(buffer)));
        }
    }
}
