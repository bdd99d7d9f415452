/*
 * Talks to an external web integration service configured through a property bag. Each call
 * form-encodes its arguments, POSTs them to the configured URL with optional credentials and
 * certificate handling, and deserializes the JSON reply strictly. The user list is then validated
 * entry by entry and converted into directory users, while authentication returns the service's
 * succeeded flag.
 */
using RalviRio.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

internal static class AppIntegrationClient
{
	private static T InternalSend<T>(PropertyBag prop, System.Collections.Specialized.NameValueCollection args) where T : class
	{
		string url = prop.ReadString("public.ldap.appIntegration.url");
		string authUserName = prop.ReadString("public.ldap.appIntegration.userName");
		string authPassword = prop.ReadPassword("public.ldap.appIntegration.password");
		// A missing setting counts as false.
		var ignoreSslErrors = prop.ReadBoolean("public.ldap.appIntegration.ignoreSslPolicyErrors").GetValueOrDefault(false);

        // The callback is registered for this request only and removed in the finally block, even
        // when the call throws.
        System.Net.Security.RemoteCertificateValidationCallback externalRemoteCertificateValidationCallback = CertificateHelper.GetExternalRemoteCertificateValidationCallback(ignoreSslErrors);

		// The body is built in memory first so ContentLength can be set before the request stream
		// is opened.
		using (MSMemoryStream buf = new MSMemoryStream())
		using (StreamWriter writer = new StreamWriter(buf, new UTF8Encoding(false)))
		{
			string[] keys = args.AllKeys;
			for (int i = 0; i < keys.Length; i++)
			{
				string key = keys[i];

				// Pairs are joined with '&', keys and values are UTF-8 URL-encoded, and null
				// values are sent as empty. For example, cmd "auth" and user "a b" give
				// "cmd=auth&user=a+b".
				if (i != 0)
				{
					writer.Write('&');
				}
				writer.Write(HttpUtility.UrlEncode(key, Encoding.UTF8));
				writer.Write('=');
				writer.Write(HttpUtility.UrlEncode(args[key] ?? string.Empty, Encoding.UTF8));
			}

			// Flush moves the writer's buffered text into buf, so buf.Length equals the full body
			// length.
			writer.Flush();
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
			ServerCertificateHooks.RegisterServerCertificateValidationCallback(req, externalRemoteCertificateValidationCallback);
			try
			{
				req.ProtocolVersion = HttpVersion.Version10;
				// A null proxy means a direct connection, bypassing any system proxy.
				req.Proxy = null;
				req.Method = "POST";
				req.KeepAlive = true;
				req.ContentLength = buf.Length;
				req.ContentType = "application/x-www-form-urlencoded";
				req.UseDefaultCredentials = false;
				if (authUserName != null && authPassword != null)
				{
					req.Credentials = new NetworkCredential(authUserName, authPassword);
				}
				using (Stream s = req.GetRequestStream())
				{
					// Rewinds buf because writing left its position at the end.
					buf.Seek(0, SeekOrigin.Begin);
					StreamHelper.CopyToEnd(buf, s);
				}
				using (var response = req.GetResponse())
				using (Stream responseStream = response.GetResponseStream())
				using (StreamReader responseReader = new StreamReader(responseStream, Encoding.UTF8))
				using (Newtonsoft.Json.JsonReader json = new Newtonsoft.Json.JsonTextReader(responseReader))
				{
					// Any JSON property that does not bind to a member of T fails the call, so an
					// unexpected reply shape surfaces as an exception.
					return new Newtonsoft.Json.JsonSerializer
					{
						MissingMemberHandling = MissingMemberHandling.Error
					}
					.Deserialize<T>(json);
				}
			}
			finally
			{
				ServerCertificateHooks.UnregisterServerCertificateValidationCallback(req);
			}
		}
	}

	public static List<DirectoryUser> GetUserList(PropertyBag prop)
	{
		System.Collections.Specialized.NameValueCollection args = new System.Collections.Specialized.NameValueCollection();
		args.Add("cmd", "list");
		LdapUserInfo[] response = InternalSend<LdapUserInfo[]>(prop, args);
		List<DirectoryUser> userList = new List<DirectoryUser>(response.Length);
		// Tracks names across the whole list. Names must already be lower case, so "alice"
		// appearing twice is rejected.
		HashSet<string> uniqueUserNames = new HashSet<string>();
		foreach (LdapUserInfo item in response)
		{
			// Each check throws and aborts the whole list instead of skipping the bad entry.
			if (string.IsNullOrEmpty(item.UserName))
			{
				throw new Exception("The JSON property userName is missing or contains an empty string.");
			}
			if (item.UserName != item.UserName.ToLowerInvariant())
			{
				throw new Exception(string.Format("The user name '{0}' contains upper case characters. RalviRio Server user names have to be lower case.", item.UserName));
			}
			if (item.UserName.IndexOfAny(new char[] { '/', '\\' }) != -1)
			{
				throw new Exception(string.Format("The user name '{0}' contains slashes or backslashes. RalviRio Server user names must not contain slashes or backslashes.", item.UserName));
			}
			if (!uniqueUserNames.Add(item.UserName))
			{
				throw new Exception(string.Format("Two or more entries of the user '{0}' have been found. Duplicate entries are not allowed.", item.UserName));
			}

			// Duplicate addresses are checked per user only, so the same address under two
			// different users passes.
			HashSet<string> uniqueEmailAddresses = new HashSet<string>();
			if (item.EmailAddresses != null)
			{
				foreach (string emailAddress in item.EmailAddresses)
				{
					if (string.IsNullOrEmpty(emailAddress))
					{
						throw new Exception(string.Format("User '{0}': A specified e-mail address is empty.", item.UserName));
					}

					if (!EmailValidator.IsEmailAddress(emailAddress))
					{
						throw new Exception(string.Format("The e-mail address '{0}' is not valid.", emailAddress));
					}
					if (emailAddress != emailAddress.ToLowerInvariant())
					{
						throw new Exception(string.Format("The e-mail address '{0}' contains upper case characters. E-mail addresses stored in RalviRio Server have to be lower case.", emailAddress));
					}
					if (!uniqueEmailAddresses.Add(emailAddress))
					{
						throw new Exception(string.Format("The e-mail address '{0}' has been specified two or more times in the info object of user '{1}'.", emailAddress, item.UserName));
					}
				}
			}

			DirectoryUser userInfo = new DirectoryUser();
			// Values are normalized only after the checks above, which ran on the raw strings.
			userInfo.UserName = StringNormalizer.Normalize(item.UserName);
			userInfo.DistinguishedName = StringNormalizer.Normalize(item.DistinguishedName);
			userInfo.FullName = StringNormalizer.Normalize(item.FullName);
			// A null or empty address list leaves SmtpAddresses unset; otherwise the addresses are
			// copied into a new array.
			if (item.EmailAddresses != null && item.EmailAddresses.Length != 0)
			{
				userInfo.SmtpAddresses = new string[item.EmailAddresses.Length];
				Array.Copy(item.EmailAddresses, userInfo.SmtpAddresses, item.EmailAddresses.Length);
			}
			userList.Add(userInfo);
		}
		return userList;
	}

	public static bool Authenticate(PropertyBag prop, string userName, string password)
	{
		System.Collections.Specialized.NameValueCollection args = new System.Collections.Specialized.NameValueCollection();
		args.Add("cmd", "auth");
		args.Add("user", userName);
		args.Add("pass", password);
		// Transport and JSON errors propagate as exceptions rather than returning false.
		return InternalSend<AuthenticationResult3>(prop, args).Succeeded;
	}
}
