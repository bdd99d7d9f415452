/*
 * Wraps an XML RPC maintenance API reached over HTTPS to list domains, groups and user accounts.
 * MaintenanceApiClient is a synchronous facade: its constructor authenticates at once, and each of
 * its methods blocks on an async call of the nested MaintenanceHttpClient. That client posts XML
 * request templates and parses the XML replies with XPath. Authentication stores a session id
 * (sid) that every later request embeds, so the constructor must succeed before any other call.
 * TryGetResultDocumentFromResponse is the shared gate that turns HTTP errors, unreadable XML and
 * untyped replies into FilterException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using RalviRio.Storage.DirectoryServices;


internal sealed class MaintenanceApiClient : IDisposable
{
	private readonly MaintenanceHttpClient client;

	/// <summary>
	/// serverName becomes the host part of a fixed API path. timeout is in seconds, and 0 or less
	/// keeps HttpClient's default. ignoreSslWarnings selects the certificate validation callback.
	/// </summary>
	public MaintenanceApiClient(string serverName, bool ignoreSslWarnings, int timeout, string userName, string password)
	{
		var uri = "https://" + serverName + "/icewarpapi/";
		client = new MaintenanceHttpClient(uri, timeout, CertificateHelper.GetExternalRemoteCertificateValidationCallback(ignoreSslWarnings));

		Logger.Info("Connecting to IceWarp Maintenance API at " + uri);
		// On any failure the HTTP client is disposed before rethrowing, because a constructor that
		// throws hands no object back for the caller to dispose. An HttpRequestException wrapping
		// a WebException is logged, and the inner WebException is rethrown in its place.
		try
		{
			client.AuthenticatePlain(userName, password).GetAwaiter().GetResult();
		}
		catch (HttpRequestException e) when (e.InnerException is WebException ie)
		{
			Logger.Exception("Authentication to IceWarp Maintenance API failed", e);
			client.Dispose();
			throw ie;
		}
		catch
		{
			client.Dispose();
			throw;
		}
		Logger.Info("Connected to IceWarp Maintenance API");
	}

	public string[] GetDomainList()
	{
		return client.GetDomains().GetAwaiter().GetResult();
	}

	public IEnumerable<string> GetGroups(string domain)
	{
		return client.GetGroups(domain).GetAwaiter().GetResult();
	}

	/// <summary>
	/// Makes the paged listing calls for the account names, then one property request per account
	/// in listing order. A domain of 250 users therefore costs 3 listing calls plus 250 property
	/// calls.
	/// </summary>
	public AccountInfo[] GetUserList(string domain)
	{
		var accounts = new List<AccountInfo>();

		var userNames = client.GetUsers(domain).GetAwaiter().GetResult();

		foreach (var userName in userNames)
		{
			accounts.Add(client.GetAccountInfo(userName).GetAwaiter().GetResult());
		}

		return accounts.ToArray();
	}

	public void Dispose()
	{
		client?.Dispose();
	}

	private class MaintenanceHttpClient : IDisposable
	{
		#region Request Templates

		// See https://www.icewarp.com/icewarp/api/reference/#authenticate_iq_rpc

		internal static class RequestTemplates
		{

			// See https://www.icewarp.com/icewarp/api/entities/authenticate/

			public const string AuthPlain =
				"<iq format=\"application/xml\">\r\n" +
				"  <query xmlns=\"admin:iq:rpc\">\r\n" +
				"    <commandname>authenticate</commandname>\r\n" +
				"    <commandparams>\r\n" +
				"      <authtype>0</authtype>\r\n" +
				"      <email>{0}</email>\r\n" +
				"      <password>{1}</password>\r\n" +
				"      <digest></digest>\r\n" +
				"      <persistentlogin>0</persistentlogin>\r\n" +
				"    </commandparams>\r\n" +
				"  </query>\r\n" +
				"</iq>";


			// See https://www.icewarp.com/icewarp/api/entities/getdomainsinfolist/

			public const string GetDomains =
				"<iq sid=\"{0}\" format=\"application/xml\">\r\n" +
				"  <query xmlns=\"admin:iq:rpc\">\r\n" +
				"    <commandname>getdomainsinfolist</commandname>\r\n" +
				"    <commandparams></commandparams>\r\n" +
				"  </query>\r\n" +
				"</iq>";


			// See https://www.icewarp.com/icewarp/api/entities/getaccountsinfolist/

			public const string GetAccounts =
				"<iq sid=\"{0}\" format=\"application/xml\">\r\n" +
				"  <query xmlns=\"admin:iq:rpc\">\r\n" +
				"    <commandname>getaccountsinfolist</commandname>\r\n" +
				"    <commandparams>\r\n" +
				"      <domainstr>{1}</domainstr>\r\n" +
				"      <filter>\r\n" +
				"        <typemask>{2}</typemask>\r\n" +
				"      </filter>\r\n" +
				"      <count>{3}</count>\r\n" +
				"      <offset>{4}</offset>\r\n" +
				"    </commandparams>\r\n" +
				"  </query>\r\n" +
				"</iq>";


			// See https://www.icewarp.com/icewarp/api/entities/getaccountproperties/

			public const string GetAccountInfo =
				"<iq sid=\"{0}\" format=\"application/xml\">\r\n" +
				"  <query xmlns=\"admin:iq:rpc\">\r\n" +
				"    <commandname>getaccountproperties</commandname>\r\n" +
				"    <commandparams>\r\n" +
				"      <accountemail>{1}</accountemail>\r\n" +
				"      <accountpropertylist>\r\n" +
				"        <item>\r\n" +
				"          <propname>u_name</propname>\r\n" +
				"        </item>\r\n" +
				"        <item>\r\n" +
				"          <propname>u_alias</propname>\r\n" +
				"        </item>\r\n" +
				"        <item>\r\n" +
				"          <propname>u_groups</propname>\r\n" +
				"        </item>\r\n" +
				"      </accountpropertylist>\r\n" +
				"    </commandparams>\r\n" +
				"  </query>\r\n" +
				"</iq>";
		}

		#endregion

		#region XPath queries
		/// <summary>
		/// Every step after the root uses the prefix x, which CreateNamespaceManager binds to
		/// admin:iq:rpc. The root iq step is unprefixed, so it only matches an iq element that is
		/// in no namespace.
		/// </summary>
		internal static class XPathQueries
		{
			public const string Query = "/iq/x:query";
			public const string Error = "/iq/x:query/x:error";
			public const string Result = "/iq/x:query/x:result";
			public const string ResultItem = "/iq/x:query/x:result/x:item";
			public const string ResultOverallCount = "/iq/x:query/x:result/x:overallcount";

			public const string ResultItemName = "/iq/x:query/x:result/x:item/x:name";
			public const string ResultItemEmail = "/iq/x:query/x:result/x:item/x:email";

			/// <summary>
			/// Unlike the others, these two are relative and are evaluated against each result item
			/// node, not against the document.
			/// </summary>
			public const string AccountItemNodePropertyName = "x:apiproperty/x:propname";
			public const string AccountItemNodePropertyValue = "x:propertyval/x:val";
		}
		#endregion

		/// <summary>
		/// The numeric value goes into the typemask filter of the account listing request.
		/// </summary>
		internal enum AccountType
		{
			User = 0,
			Group = 7
		}

		private readonly string url;
		/// <summary>
		/// Session id set by AuthenticatePlain and formatted into the sid attribute of every later
		/// request; it is null until authentication succeeds.
		/// </summary>
		private string sid;
		/// <summary>
		/// Number of accounts requested per listing call.
		/// </summary>
		private const int pagesize = 100;
		private readonly HttpClient client;

		public MaintenanceHttpClient(string url, int timeout, RemoteCertificateValidationCallback serverCertificateValidationCallback)
		{
			if (url == null)
			{
				throw new ArgumentNullException(nameof(url));
			}

			if (serverCertificateValidationCallback == null)
			{
				throw new ArgumentNullException(nameof(serverCertificateValidationCallback));
			}

			this.url = url;

			// The handler forwards certificate checks to the supplied callback; passing true to
			// HttpClient makes it dispose the handler as well.
			var handler = new HttpClientHandler
			{
				ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => serverCertificateValidationCallback.Invoke(sender, cert, chain, sslPolicyErrors)
			};

			client = new HttpClient(handler, true);

			if (timeout > 0)
			{
				client.Timeout = TimeSpan.FromSeconds(timeout);
			}
		}

		private static XmlNamespaceManager CreateNamespaceManager(XmlDocument doc)
		{
			var namespaceManager = new XmlNamespaceManager(doc.NameTable);
			namespaceManager.AddNamespace("x", "admin:iq:rpc");
			return namespaceManager;
		}

		public async Task AuthenticatePlain(string userName, string password)
		{
			// User name and password are XML-escaped before formatting, so characters such as & or
			// < become entities and cannot break the request body.
			var requestBody = string.Format(RequestTemplates.AuthPlain, SecurityElement.Escape(userName), SecurityElement.Escape(password));
			var responseMessage = await client.PostAsync(url, ToContent(requestBody));

			var (isResult, doc) = await TryGetResultDocumentFromResponse(responseMessage);

			if (isResult)
			{
				// On a result reply, the session id comes from the sid attribute of the reply's
				// root element.
				sid = doc.DocumentElement?.Attributes["sid"]?.Value;

				if (sid == null)
				{
					Logger.Info("IceWarp authentication successful but sid is missing in response.");
					throw new FilterException("IceWarp authentication successful but sid is missing in response.");
				}
			}
			else
			{
				// On an error reply, the message logged and thrown is the uid attribute of the
				// error element.
				var namespaceManager = CreateNamespaceManager(doc);

				var errorAttributes = doc.DocumentElement?.SelectSingleNode(XPathQueries.Error, namespaceManager)?.Attributes;

				if (errorAttributes != null)
				{
					var message = errorAttributes["uid"]?.InnerText;
					Logger.Info("IceWarp authentication failed. User: " + userName + ", Message: " + message);
					throw new FilterException("IceWarp authentication failed. User: " + userName + ", Message: " + message);
				}
			}
		}


		/// <summary>
		/// Sends one request for the whole domain list, with no paging, and returns each result
		/// item's name in reply order. An empty result gives an empty array.
		/// </summary>
		public async Task<string[]> GetDomains()
		{
			var domains = new List<string>();

			var requestBody = string.Format(RequestTemplates.GetDomains, sid);
			var responseMessage = await client.PostAsync(url, ToContent(requestBody));

			var (isResult, doc) = await TryGetResultDocumentFromResponse(responseMessage);

			if (!isResult)
			{
				var namespaceManager = CreateNamespaceManager(doc);
				var message = doc.DocumentElement?.SelectSingleNode(XPathQueries.Error, namespaceManager)?.Attributes?["uid"]?.InnerText;

				// ReSharper disable once ConditionIsAlwaysTrueOrFalseAccordingToNullableAPIContract
				// ReSharper disable once ConditionalAccessQualifierIsNonNullableAccordingToAPIContract
				Logger.Info("IceWarp GetDomains failed. Message: " + message);
				throw new FilterException("IceWarp GetDomains failed. Message: " + message);
			}

			// ReSharper disable once AssignNullToNotNullAttribute
			foreach (XmlNode node in doc.SelectNodes(XPathQueries.ResultItemName, CreateNamespaceManager(doc)))
			{
				var domain = node.InnerText;
				Logger.Info("IceWarp found domain: " + domain);
				domains.Add(domain);
			}

			return domains.ToArray();
		}

		/// <summary>
		/// Pages through group accounts 100 at a time until the count received reaches the server's
		/// overall count. For an overall count of 250, the offsets are 0, 100 and 200; after the
		/// third page, index is 250 and the loop ends. An empty page also ends the loop, and it
		/// throws if fewer accounts than announced have arrived.
		/// </summary>
		public async Task<List<string>> GetGroups(string domain)
		{
			var groupList = new List<string>();
			int index = 0, overallCount;
			do
			{
				const AccountType accountType = AccountType.Group;

				var (overallCount2, accounts) = await this.GetAccounts(domain, accountType, pagesize, index);
				overallCount = overallCount2;
				// index advances by the number of accounts actually delivered, not by pagesize, so
				// a short page is followed by a request at the right offset.
				index += accounts.Count;

				// Only the part of each trimmed address before @ is kept, so " sales@dom " becomes
				// "sales".
				groupList.AddRange(accounts.Select(account => account.Trim().Split('@')[0]));

				if (accounts.Count == 0)
				{
					if (groupList.Count < overallCount)
					{
						throw new FilterException($"Server announced further groups but delivered no more. Received {groupList.Count} so far, expected {overallCount} in total.");
					}
				}
				else if (index < overallCount)
				{
					continue;
				}

				break;
			} while (true);
			return groupList;
		}

		/// <summary>
		/// Uses the same paging loop as GetGroups, with the User type mask, and keeps each address
		/// whole after trimming.
		/// </summary>
		public async Task<List<string>> GetUsers(string domain)
		{
			var userList = new List<string>();
			int index = 0, overallCount;
			do
			{
				const AccountType accountType = AccountType.User;

				var (overallCount2, accounts) = await this.GetAccounts(domain, accountType, pagesize, index);
				overallCount = overallCount2;
				index += accounts.Count;

				userList.AddRange(accounts.Select(account => account.Trim()));

				if (accounts.Count == 0)
				{
					if (userList.Count < overallCount)
					{
						throw new FilterException($"Server announced further users but delivered no more. Received {userList.Count} so far, expected {overallCount} in total.");
					}
				}
				else if (index < overallCount)
				{
					continue;
				}

				break;
			} while (true);
			return userList;
		}

		/// <summary>
		/// Returns the overall count the server reports for the whole listing, along with the email
		/// of each item on this page. domain is XML-escaped, and type is sent as its number, 0 or
		/// 7.
		/// </summary>
		private async Task<(int, List<string>)> GetAccounts(string domain, AccountType type, int count, int offset)
		{
			var accountList = new List<string>();

			var requestBody = string.Format(RequestTemplates.GetAccounts, sid, SecurityElement.Escape(domain), (int)type, count, offset);
			var responseMessage = await client.PostAsync(url, ToContent(requestBody));

			var (isResult, doc) = await TryGetResultDocumentFromResponse(responseMessage);

			var namespaceManager = CreateNamespaceManager(doc);

			if (!isResult)
			{
				var message = doc.DocumentElement?.SelectSingleNode(XPathQueries.Error, namespaceManager)?.Attributes?["uid"]?.InnerText;

				// ReSharper disable once ConditionIsAlwaysTrueOrFalseAccordingToNullableAPIContract
				// ReSharper disable once ConditionalAccessQualifierIsNonNullableAccordingToAPIContract
				// ReSharper disable once HeuristicUnreachableCode
				Logger.Info($"IceWarp GetAccounts failed. AccountType: {type}, Message: {message}");
				throw new FilterException(message);
			}

			var overallCountString = doc.SelectSingleNode(XPathQueries.ResultOverallCount, namespaceManager)?.InnerText;
			// A missing overallcount element gives null, which TryParse rejects, so such a reply
			// is an error rather than an empty listing. The paging callers rely on this count to
			// stop.
			if (!int.TryParse(overallCountString, out var overallCount))
			{
				throw new FilterException("Invalid overall count value returned: " + overallCountString);
			}

			// ReSharper disable once AssignNullToNotNullAttribute

			foreach (XmlNode node in doc.SelectNodes(XPathQueries.ResultItemEmail, namespaceManager))
			{
				var userName = node.InnerText;
				Logger.Info("IceWarp found account: " + userName);
				accountList.Add(userName);
			}

			return (overallCount, accountList);
		}


		/// <summary>
		/// Requests the u_name, u_alias and u_groups properties of one account and fills an
		/// AccountInfo keyed by the address passed in. A property absent from the reply leaves its
		/// field null.
		/// </summary>
		public async Task<AccountInfo> GetAccountInfo(string account)
		{
			var requestBody = string.Format(RequestTemplates.GetAccountInfo, sid, SecurityElement.Escape(account));
			var responseMessage = await client.PostAsync(url, ToContent(requestBody));

			var (isResult, doc) = await TryGetResultDocumentFromResponse(responseMessage);

			var namespaceManager = CreateNamespaceManager(doc);

			if (!isResult)
			{
				var message = doc.DocumentElement?.SelectSingleNode(XPathQueries.Error, namespaceManager)?.Attributes?["uid"]?.InnerText;

				// ReSharper disable once ConditionIsAlwaysTrueOrFalseAccordingToNullableAPIContract
				// ReSharper disable once ConditionalAccessQualifierIsNonNullableAccordingToAPIContract
				Logger.Info("IceWarp GetAccountInfo failed. Account: " + account + ", Message: " + message);
				throw new FilterException(message);
			}

			var accountInfo = new AccountInfo { MailboxAndDomain = account };

			// ReSharper disable once AssignNullToNotNullAttribute

			foreach (XmlNode node in doc.SelectNodes(XPathQueries.ResultItem, namespaceManager))
			{
				// Name and value are read relative to each item; an item whose name matches no
				// case in the switch changes nothing.
				var property = node.SelectSingleNode(XPathQueries.AccountItemNodePropertyName, namespaceManager)?.InnerText;
				var value = node.SelectSingleNode(XPathQueries.AccountItemNodePropertyValue, namespaceManager)?.InnerText;

				switch (property)
				{
					case "u_name":
						Logger.Info("IceWarp found u_name for account " + account + ": " + value);
						accountInfo.Name = value;
						break;

					case "u_groups":
						Logger.Info("IceWarp found u_groups for account " + account + ": " + value);
						// Groups arrive as a semicolon-separated list. Empty entries are dropped
						// and each group is cut to its part before @, so "a@d;;b@d" gives ["a",
						// "b"]. A null value gives an empty array.
						accountInfo.UserGroupNames = value?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)?.Select(@group => @group.Trim().Split('@')[0])?.ToArray()
						                     ?? Array.Empty<string>();
						break;

					case "u_alias":
						Logger.Info("IceWarp found u_alias for account " + account + ": " + value);
						// Aliases are also split on semicolons, but they are neither trimmed nor
						// cut at @.
						accountInfo.Aliases = value?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
						break;
				}
			}

			return accountInfo;
		}


		/// <summary>
		/// Returns the parsed document together with true when the root's type attribute is
		/// "result" and false when it is "error".
		/// </summary>
		private async Task<(bool result, XmlDocument document)> TryGetResultDocumentFromResponse(HttpResponseMessage response)
		{
			if (!response.IsSuccessStatusCode)
			{
				Logger.Error($"IceWarp invalid response. Unexpected HttpStatusCode {response.StatusCode}");
				throw new FilterException($"IceWarp invalid response. Unexpected HttpStatusCode {response.StatusCode}");
			}

			var doc = new XmlDocument();

			try
			{
				var s = await response.Content.ReadAsStringAsync();
				doc.LoadXml(s);
			}
			catch (Exception e)
			{
				Logger.Exception("Failed reading IceWarp response", e);
				throw new FilterException(SR.IceWarpUnexpectedResponse(e.Message), e);
			}

			if (doc.DocumentElement == null)
			{
				throw new FilterException("IceWarp response incomplete");
			}

			// The type comparison is exact, so a value such as "Result" counts as neither and is
			// rejected below.
			var isError = doc.DocumentElement.Attributes["type"].InnerText == "error";

			var isResult = doc.DocumentElement.Attributes["type"].InnerText == "result";

			if (isError == isResult)
			{
				throw new FilterException("IceWarp invalid response is neither error nor result");
			}

			return (isResult, doc);
		}


		/// <summary>
		/// Every request is posted as UTF-8 with content type application/xml.
		/// </summary>
		private static StringContent ToContent(string requestBody)
		{
			return new StringContent(requestBody, System.Text.Encoding.UTF8, "application/xml");
		}

		public void Dispose()
		{
			client?.Dispose();
		}
	}

	/// <summary>
	/// Plain data holder. UserGroupNames hold names without their domain part, while Aliases keep
	/// theirs.
	/// </summary>
	public class AccountInfo
	{
		public string MailboxAndDomain;

		public string Name;

		public string[] UserGroupNames;

		public string[] Aliases;
	}
}
