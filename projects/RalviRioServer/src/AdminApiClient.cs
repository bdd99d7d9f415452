using System;
using System.Collections;
using System.Collections.Generic;
using RalviRio.Core;
// the JSON document the Kerio Admin API's JSON-RPC client (JsonRpcClient) exchanges
using JsonObject = Newtonsoft.Json.Linq.JObject;
using JsonArray = Newtonsoft.Json.Linq.JArray;
using JsonValue = Newtonsoft.Json.Linq.JToken;

internal sealed class AdminApiClient : IDisposable
{
	private JsonRpcClient _client;

	public AdminApiClient(string serverName, bool ignoreSslWarnings)
	{
		// Parse receives 4040 and the Legacy format along with the name. The URL is built from the
		// parsed address's text, not from serverName itself.
		ServerAddress spec =
			ServerAddress.Parse(serverName, 4040, ServerAddress.AddressFormat.Legacy);
		_client = new JsonRpcClient("https://" + spec.ToString() + "/admin/api/jsonrpc/", 0,
			CertificateValidation.GetExternalRemoteCertificateValidationCallback(ignoreSslWarnings));
	}

	public void Login(string userName, string password)
	{
		JsonObject request = new JsonObject
		{
			["userName"] = userName,
			["password"] = password,
			["application"] = new JsonObject()
		};

		request["application"]["name"] = AppInfo.GetFullAppName(false);
		request["application"]["vendor"] = MSEnv.AppCompany;
		request["application"]["version"] = MSEnv.AppVersion;

		JsonValue response = _client.Invoke("Session.login", request);
		// A login response without a token gives a null header value here rather than an exception
		// from the cast.
		_client.AddtlHttpRequestHeaders["X-Token"] = (string)response["token"];
	}

	public void Logout()
	{
		_client.Invoke("Session.logout", null);
		// The header is removed only after Invoke, so the logout request itself still carries the
		// token.
		_client.AddtlHttpRequestHeaders.Remove("X-Token");
	}

	public string GetProductNameAndVersion()
	{
		JsonValue response = _client.Invoke("Server.getProductInfo", null);
		JsonValue info = response["info"];
		// Example: productName "X", version "1.2", buildNumber "3" and releaseType "final" give "X
		// Version 1.2 Build 3 final" before normalizing.
		return StringNormalizer.Normalize((string)info["productName"] + " Version " + (string)info["version"]
			+ " Build " + (string)info["buildNumber"] + " " + (string)info["releaseType"]);
	}

	public IEnumerable<KerioDomain> GetDomains()
	{
		JsonObject request = new JsonObject();
		request["query"] = new JsonObject();
		request["query"]["fields"] = new JsonArray("id", "name", "aliasList");

		JsonValue response = _client.Invoke("Domains.get", request);

		foreach (JsonObject item in (IEnumerable<JsonValue>)(JsonArray)response["list"])
		{
			KerioDomain domain = new KerioDomain();
			domain.Id = (string)item["id"];
			domain.Name = (string)item["name"];

			foreach (JsonValue alias in (IEnumerable)item["aliasList"])
			{
				domain.Aliases.Add((string)alias);
			}

			yield return domain;
		}
	}

	public IEnumerable<KeyValuePair<string, string>> GetGroups(string domainId)
	{
		JsonObject request = new JsonObject();
		request["query"] = new JsonObject();
		request["query"]["fields"] = new JsonArray("name", "description");
		// A limit of -1 is sent for groups only; GetUsers sends no limit field.
		request["query"]["limit"] = -1;
		request["domainId"] = domainId;

		JsonValue response = _client.Invoke("Groups.get", request);

		foreach (JsonObject item in (IEnumerable<JsonValue>)(JsonArray)response["list"])
		{
			string key = (string)item["name"];
			string value = StringNormalizer.Normalize((string)item["description"]);

			yield return new KeyValuePair<string, string>(key, value);
		}
	}
	public IEnumerable<KerioUser> GetUsers(string domainId)
	{
		JsonObject request = new JsonObject();
		request["query"] = new JsonObject();
		request["query"]["fields"] = new JsonArray("loginName", "isEnabled", "fullName", "emailAddresses",
			"userGroups");
		request["domainId"] = domainId;

		JsonValue response = _client.Invoke("Users.get", request);

		foreach (JsonObject item in (IEnumerable<JsonValue>)(JsonArray)response["list"])
		{
			yield return new KerioUser(item);
		}
	}

	public void Dispose()
	{
		DisposeHelper.DisposeAndNull(ref _client);
	}
}
