/*
 * Wraps an HTTP directory service for one cloud environment, turning its JSON pages into arrays of
 * groups, users and group members. Login must run first: it stores the token that GetGroups and
 * GetUsers check and that every data request sends in its Authorization header. RequestJsonObject
 * fetches page after page by copying each page's skip token into the request URL, and
 * InnerRequestJsonObject performs each GET within this instance's own connection group, which
 * Dispose closes. Failed calls are rethrown with text taken from the service's JSON error body
 * when one can be read. AuthenticateUser is static and independent of the token: it checks a
 * user's password by posting a SOAP request with that user's credentials.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using RalviRio.Storage.DirectoryServices;
using Newtonsoft.Json;

internal sealed class AzureAdClient : IDisposable
{
	/// <summary>
	/// Null until Login runs; InnerRequestJsonObject builds the Authorization header from its
	/// TokenType and Token.
	/// </summary>
	private ServicePrincipalToken _token;

	private readonly AzureCloudEnvironment azureEnvironment;

	/// <summary>
	/// One group name per instance, so this client's keep-alive connections are pooled apart from
	/// other clients' and Dispose can close exactly these.
	/// </summary>
	private string _connectionGroupName = Guid.NewGuid().ToString();

	public AzureAdClient(AzureCloudEnvironment azureEnvironment)
	{
		this.azureEnvironment = azureEnvironment;
	}

	public string ServiceDisplayName
	{
		get
		{
			// AzurePublic and AzureGermany give "Office 365" and every other environment gives
			// "Microsoft 365"; the name is used only inside failure messages.
			switch (azureEnvironment)
			{
				case AzureCloudEnvironment.AzurePublic:
				case AzureCloudEnvironment.AzureGermany:
					return "Office 365";

				default:
					return "Microsoft 365";
			}
		}
	}

	/// <summary>
	/// The new token is stored before authorization is tried, so it replaces any earlier token even
	/// when the login throws.
	/// </summary>
	public void Login(string domainName, string servicePrincipalName, string password)
	{
		_token = new ServicePrincipalToken(azureEnvironment, servicePrincipalName, domainName);

		if (!_token.AuthorizeServicePrincipal(password))
		{
			throw new Exception(StringResources.AzureADLoginFailed);
		}
	}

	public AzureAdGroup[] GetGroups(string domainName)
	{
		if (!_token.Authorized)
		{
			throw new Exception(StringResources.AzureADNoToken);
		}

		try
		{
			return RequestJsonObject<AzureAdGroup>(string.Format(AzureEndpoints.GetGroupsUrl(azureEnvironment), domainName));
		}
		catch (WebException ex)
		{
			// A WebException may carry a JSON error body from the service, which
			// GetJsonErrorMessage reads; any other exception is formatted directly. Both keep the
			// original as the inner exception.
			ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
			throw new Exception(StringResources.AzureADGetGroupsFailed(ServiceDisplayName, GetJsonErrorMessage(ex.Response)), ex);
		}
		catch (Exception ex)
		{
			ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
			throw new Exception(StringResources.AzureADGetGroupsFailed(ServiceDisplayName, ExceptionHelper.Format(ex)), ex);
		}
	}

	public AzureAdUser[] GetUsers(string domainName)
	{
		if (!_token.Authorized)
		{
			throw new Exception(StringResources.AzureADNoToken);
		}

		try
		{
			return RequestJsonObject<AzureAdUser>(string.Format(AzureEndpoints.GetUsersUrl(azureEnvironment), domainName));
		}
		catch (WebException ex)
		{
			ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);

			throw new Exception(StringResources.AzureADGetUsersFailed(ServiceDisplayName, GetJsonErrorMessage(ex.Response)),
				ex);
		}
		catch (Exception ex)
		{
			ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
			throw new Exception(StringResources.AzureADGetUsersFailed(ServiceDisplayName, ExceptionHelper.Format(ex)), ex);
		}
	}

	/// <summary>
	/// groupsDone starts empty on each call, while users is filled in place and may already hold
	/// entries, which are never overwritten. The starting group is not put into groupsDone, so with
	/// A containing B and B containing A, A is fetched a second time and B is then skipped.
	/// </summary>
	public void GetMembers(string domainName, string groupId, Dictionary<string, AzureAdUser> users,
		bool recurse = true)
	{
		HashSet<string> groupsDone = new HashSet<string>();
		InternalGetMembers(domainName, groupId, groupsDone, users, recurse);
	}

	/// <summary>
	/// Returns true when GetResponse succeeds and false when it throws, for example on rejected
	/// credentials; exceptions from building the request or writing the body still propagate.
	/// </summary>
	public static bool AuthenticateUser(AzureCloudEnvironment azureEnvironment, string userPrincipalName, string password)
	{
		StringBuilder sbSoapRequest = new StringBuilder();

		sbSoapRequest.Append(
			"<?xml version=\"1.0\" encoding=\"utf-8\"?>"
			+ "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" "
			+ "xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\" "
			+ "xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">"
			+ "<s:Header>"
			+ "<t:RequestServerVersion Version=\"Exchange2007_SP1\"/>"
			+ "</s:Header>"
			+ "<s:Body>"
			+ "<m:GetFolder><m:FolderShape><t:BaseShape>IdOnly</t:BaseShape></m:FolderShape><m:FolderIds>"
			+ "<t:DistinguishedFolderId Id=\"msgfolderroot\"/>"
			+ "</m:FolderIds></m:GetFolder>"
			+ "</s:Body>" + "</s:Envelope>");

		// ContentLength must be the UTF-8 byte count, not the character count of the string.
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sbSoapRequest.ToString());

		// A fresh group per call keeps this user's authenticated connection from being pooled with
		// another check and lets the finally block close it.
		string groupName = Guid.NewGuid().ToString();
		try
		{
			HttpWebRequest eWSRequest = (HttpWebRequest)WebRequest.Create(AzureEndpoints.GetUserAuthenticationUrl(azureEnvironment));
			eWSRequest.ConnectionGroupName = groupName;
			eWSRequest.Proxy = null;
			eWSRequest.UserAgent = "MacOutlook/14.2.0.101115 (Intel Mac OS X 10.6.2)";
			eWSRequest.Method = "POST";
			eWSRequest.Credentials = new NetworkCredential(userPrincipalName, password);
			eWSRequest.KeepAlive = true;
			eWSRequest.UnsafeAuthenticatedConnectionSharing = true;

			eWSRequest.ContentLength = bytes.Length;
			eWSRequest.ContentType = "text/xml";
			eWSRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

			using (Stream outputStream = eWSRequest.GetRequestStream())
			{
				outputStream.Write(bytes, 0, bytes.Length);
				outputStream.Flush();
				outputStream.Close();
			}

			try
			{
				// Only success matters, so the response is disposed without reading its body.
				using (eWSRequest.GetResponse())
				{
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
		finally
		{
			// Runs on every exit path, including a false result or an exception, closing the
			// connections opened for this check.
			ServicePointManager.FindServicePoint(AzureEndpoints.GetUserAuthenticationUrl(azureEnvironment), null)
				.CloseConnectionGroup(groupName);
		}
	}

	/// <summary>
	/// Subgroups are queued and visited only after the try block, so a failure in a nested group is
	/// wrapped once by its own call, not again by each parent.
	/// </summary>
	private void InternalGetMembers(string domainName, string groupId, HashSet<string> groupsDone,
		Dictionary<string, AzureAdUser> users, bool recurse)
	{
		List<string> groupsTodo = new List<string>();

		try
		{
			AzureAdGroupMember[] members =
				RequestJsonObject<AzureAdGroupMember>(string.Format(AzureEndpoints.GetGroupMembersUrl(azureEnvironment), domainName, groupId));

			if (members != null)
			{
				foreach (AzureAdGroupMember member in members)
				{
					// HashSet.Add returns false for a group already queued, which stops cycles and
					// repeated visits.
					if (recurse && (member.ObjectType == "Group") && groupsDone.Add(member.ObjectId))
					{
						groupsTodo.Add(member.ObjectId);
					}

					// Only "User" members are copied and a user already in the dictionary keeps
					// its first entry; every other object type is skipped.
					if ((member.ObjectType == "User") && !users.ContainsKey(member.ObjectId))
					{
						AzureAdUser newMember = new AzureAdUser();
						newMember.Mail = member.Mail;
						newMember.DisplayName = member.DisplayName;
						newMember.UserPrincipalName = member.UserPrincipalName;
						newMember.ObjectId = member.ObjectId;
						newMember.AssignedPlans = member.AssignedPlans;
						newMember.AccountEnabled = member.AccountEnabled;

						// The addresses go into a new list, so the stored user does not share the
						// member's list; with none, ProxyAddresses stays unset.
						if ((member.ProxyAddresses != null) && (member.ProxyAddresses.Count > 0))
						{
							newMember.ProxyAddresses = new List<string>();

							foreach (string proxyAddress in member.ProxyAddresses)
							{
								newMember.ProxyAddresses.Add(proxyAddress);
							}
						}

						users.Add(newMember.ObjectId, newMember);
					}
				}
			}
		}
		catch (WebException ex)
		{
			ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
			throw new Exception(StringResources.AzureADGetMembersFailed(ServiceDisplayName, GetJsonErrorMessage(ex.Response)), ex);
		}
		catch (Exception ex)
		{
			ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
			throw new Exception(StringResources.AzureADGetMembersFailed(ServiceDisplayName, ExceptionHelper.Format(ex)), ex);
		}

		foreach (string groupIdTodo in groupsTodo)
		{
			InternalGetMembers(domainName, groupIdTodo, groupsDone, users, recurse);
		}
	}

	/// <summary>
	/// Loops until a page has no NextLink or the body is empty. Example: if page one's NextLink
	/// carries $skiptoken=abc, the next request is the original URL with $skiptoken=abc set,
	/// replacing any earlier token.
	/// </summary>
	private T[] RequestJsonObject<T>(string uri) where T : class
	{
		List<T> objects = new List<T>();
		// uri is updated with the skip token of the next page, if paging is used.
		Uri nextLink = new Uri(uri);

		ODataPage<T> wrapper;
		do
		{
			wrapper = InnerRequestJsonObject<T>(nextLink.ToString());

			if (wrapper == null)
			{
				break;
			}

			objects.AddRange(wrapper.Value);

			if (!string.IsNullOrEmpty(wrapper.NextLink))
			{
				// Set or update skipToken
				nextLink = AzureAdClient.SetOrUpdateSkipToken(nextLink, wrapper.NextLink);
			}

		} while (wrapper != null && !string.IsNullOrEmpty(wrapper.NextLink));

		return objects.ToArray();
	}

	/// <summary>
	/// Only the skip token is taken from nextLink; the host, path and other parameters of uri are
	/// kept. Throws ArgumentException when nextLink has no $skiptoken.
	/// </summary>
	public static Uri SetOrUpdateSkipToken(Uri uri, string nextLink)
	{
		Uri nextPage = new Uri(nextLink);
		string skipToken = HttpUtility.ParseQueryString(nextPage.Query).Get("$skiptoken");
		if (skipToken == null)
		{
			throw new ArgumentException("odata.nextLink does not contain skipToken");
		}
		UriBuilder uriBuilder = new UriBuilder(uri);
		NameValueCollection queryParamters = HttpUtility.ParseQueryString(uri.Query);
		queryParamters.Set("$skiptoken", skipToken);
		uriBuilder.Query = queryParamters.ToString();

		return uriBuilder.Uri;
	}

	/// <summary>
	/// An empty response body yields null, which ends paging; JSON members with no matching
	/// property are ignored.
	/// </summary>
	private ODataPage<T> InnerRequestJsonObject<T>(string uri) where T : class
	{
		HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
		request.Proxy = null;
		request.Headers.Add(string.Format("Authorization: {0} {1}", _token.TokenType, _token.Token));
		request.ConnectionGroupName = _connectionGroupName;
		// The nometadata option asks the service to leave OData annotations out of each page.
		request.Accept = "application/json;odata=nometadata";
		request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2)";
		request.Method = "GET";
		request.KeepAlive = true;
		request.UnsafeAuthenticatedConnectionSharing = true;

		using (WebResponse response = WebRequestHelper.GetResponseWithTimeout(request))
		{
			using (Stream stream = response.GetResponseStream())
			{
				StreamReader streamReader = new StreamReader(stream);

				JsonSerializer serializer = new JsonSerializer();
				serializer.MissingMemberHandling = MissingMemberHandling.Ignore;

				string json = streamReader.ReadToEnd();
				if (string.IsNullOrEmpty(json))
				{
					return null;
				}

				return serializer.Deserialize<ODataPage<T>>(new JsonTextReader(new StringReader(json)));
			}
		}
	}

	/// <summary>
	/// Never throws. A null response gives the unknown-error text, and any read or parse failure,
	/// including a missing Body or Message, becomes a parsing-failed message. The raw JSON is
	/// logged before parsing.
	/// </summary>
	private static string GetJsonErrorMessage(WebResponse response)
	{
		try
		{
			if (response == null)
			{
				return StringResources.AzureADUnknownError;
			}

			using (Stream stream = response.GetResponseStream())
			{
				StreamReader streamReader = new StreamReader(stream);

				string json = streamReader.ReadToEnd();
				Logger.Error("Call to Microsoft Graph API failed. JSON error response: $", json);

				JsonSerializer serializer = new JsonSerializer();
				serializer.MissingMemberHandling = MissingMemberHandling.Ignore;

				var error =
					serializer.Deserialize<ODataErrorResponse>(new JsonTextReader(new StringReader(json)));

				return error.Body.Message.Value;
			}
		}
		catch (Exception ex)
		{
			return StringResources.AzureADErrorMessageParsingFailed(ExceptionHelper.Format(ex));
		}
	}

	/// <summary>
	/// Closes only this instance's connection group at the service point found for the
	/// environment's base URL.
	/// </summary>
	public void Dispose()
	{
		ServicePoint servicePoint =
			ServicePointManager.FindServicePoint(AzureEndpoints.GetBaseUrl(azureEnvironment), null);
		if (servicePoint != null)
		{
			servicePoint.CloseConnectionGroup(_connectionGroupName);
		}

		_connectionGroupName = null;
	}
}
