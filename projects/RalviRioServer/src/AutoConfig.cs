/*
 * Discovers mail server settings for a mailbox and turns them into a tested import profile.
 * EwsProfileFactory builds a journal or EwsProfile profile directly and tests it, and returns null
 * on any failure. ThunderbirdAutoConfig downloads an autoconfig XML document for the address's
 * domain and picks one incoming server from it. FinalizeProfile then turns that server into a
 * POP3, IMAP or journal profile, detects IMAP sent folders and runs a service-side test.
 * SentFolderNames supplies the localized folder names that sent-folder detection compares against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using RalviRio.Common.Types.AutoConfig;
using SocketType = RalviRio.Common.Types.AutoConfig.ThunderbirdSocketType;

internal sealed class EwsProfileFactory
{
	/// <summary>
	/// Returns null rather than throwing when the test fails, and only logs the exception. The cast
	/// to IOutboundConnectionSecurity is inside the try, so a profile type without that interface
	/// also ends in null. A non-null result always reports no TLS error.
	/// </summary>
	public static AutoConfigResult AutoConfig(ProfileHost2 profileHost, string owner, string mailAddress, string userName, string password, bool journalMailbox, bool ignoreSSLPolicyErrors)
	{
		ImportProfileBase profile = GetEwsImportProfile(profileHost, owner, mailAddress, userName, password, journalMailbox, ignoreSSLPolicyErrors);
		try
		{
			((IOutboundConnectionSecurity)profile).Test();
			return new AutoConfigResult(profile.ToProfileInfo(), false);
		}
		catch(Exception ex)
		{
			Logger.Exception(ex);
		}
		return null;
	}

	/// <summary>
	/// When userName is null, the mailbox address doubles as the login name. Journal mailboxes get
	/// ExchangeJournalImportProfile and all others get EwsProfile.
	/// </summary>
	private static ImportProfileBase GetEwsImportProfile(ProfileHost2 profileHost, string owner, string mailbox, string userName, string password, bool journalMailbox, bool ignoreSSLPolicyErrors)
	{
		ImportProfileBase profile;
		if(journalMailbox)
		{
			profile = new ExchangeJournalImportProfile(profileHost) { Owner = owner, HttpMailbox = mailbox, UserName = userName != null ? userName : mailbox, Password = password, IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors };
		}
		else
		{
			profile = new EwsProfile(profileHost) { Owner = owner, HttpMailbox = mailbox, UserName = userName != null ? userName : mailbox, Password = password, IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors };
		}
		profile.Owner = owner;
		profile.Password = password;
		return profile;
	}
}

internal sealed class ThunderbirdAutoConfig
{
	/// <summary>
	/// Returns null when no document could be downloaded. A document with no usable incomingServer
	/// entry also ends in null, because the parser returns null.
	/// </summary>
	public static ThunderbirdServer AutoConfig(string mailbox)
	{
		XmlDocument document = LoadAutoConfigXml(mailbox);
		if(document != null)
		{
			return GetProfileFromThunderbirdAutoconfigXml(document);
		}
		return null;
	}

	public static XmlDocument LoadAutoConfigXml(string emailAddress)
	{
		// Takes everything after the first @. With no @, IndexOf returns -1, plus one gives 0, so
		// the whole string is used as the domain.
		string domain = emailAddress.Substring(emailAddress.IndexOf('@') + 1);
		var urls = new List<string>();
		// Sources are tried in this order: the central autoconfig database, the domain's own
		// autoconfig host queried with the escaped address, then the domain's well-known path.
		urls.Add("https://autoconfig.thunderbird.net/v1.1/" + domain);
		urls.Add("https://autoconfig." + domain + "/mail/config-v1.1.xml?emailaddress=" + Uri.EscapeDataString(emailAddress));
		urls.Add("https://" + domain + "/.well-known/autoconfig/mail/config-v1.1.xml");
		XmlDocument result = null;
		foreach(string url in urls)
		{
			try
			{
				// The first URL that answers and parses as XML wins and stops the loop. Any
				// network or parse error is logged and the next URL is tried, so null means every
				// source failed.
				using(WebResponse response = ((HttpWebRequest)WebRequest.Create(url)).GetResponse())
				using(XmlReader reader = XmlReader.Create(response.GetResponseStream()))
				{
					var document = new XmlDocument();
					document.Load(reader);
					result = document;
					break;
				}
			}
			catch(Exception ex)
			{
				Logger.Exception("Unable to load Thunderbird autoconfig XML from URL " + url, ex);
			}
		}
		return result;
	}

	public static ThunderbirdServer GetProfileFromThunderbirdAutoconfigXml(XmlDocument doc)
	{
		// GetElementsByTagName matches incomingServer elements at any depth of the document.
		XmlNodeList servers = doc.GetElementsByTagName("incomingServer");
		ThunderbirdServer best = null;
		foreach(XmlNode server in servers)
		{
			try
			{
				XmlAttribute typeAttribute = server.Attributes["type"];
				// Entries without a type attribute are skipped silently. An unknown type name
				// makes Enum.Parse throw, which the catch below logs before the loop moves on to
				// the next entry.
				if(typeAttribute != null)
				{
					var serverType = (ThunderbirdServerType)Enum.Parse(typeof(ThunderbirdServerType), typeAttribute.Value, true);
					string hostName = null;
					int port = -1;
					SocketType? socketType = null;
					// Used when the entry has no username element; GetUserNameForIncomingServer
					// later expands this placeholder to the full address.
					string userName = "%EMAILADDRESS%";
					foreach(XmlNode child in server.ChildNodes)
					{
						// FirstChild.Value reads the element's text node. An empty element has no
						// FirstChild, so it throws and the whole entry is discarded through the
						// catch.
						switch(child.Name)
						{
							case "hostname":
								hostName = child.FirstChild.Value;
								break;
							case "port":
								port = int.Parse(child.FirstChild.Value);
								break;
							case "socketType":
								socketType = (SocketType)Enum.Parse(typeof(SocketType), child.FirstChild.Value, true);
								break;
							case "username":
								userName = child.FirstChild.Value;
								break;
						}
					}
					// A server is considered only when a host name, a non-negative port and a
					// socket type were all found.
					if(hostName != null && port >= 0 && socketType.HasValue)
					{
						var candidate = new ThunderbirdServer(serverType, hostName, port, socketType.Value, userName);
						// CompareTo above zero means the current best sorts after the candidate,
						// so the lowest-sorting server is kept. On a tie the earlier entry stays.
						if(best == null || best.CompareTo(candidate) > 0)
						{
							best = candidate;
						}
					}
				}
			}
			catch(Exception ex)
			{
				Logger.Exception("Error in Thunderbird data (" + (server != null ? server.ToString() : null) + "): ", ex);
			}
		}
		return best;
	}

	/// <summary>
	/// Only a Rebex TlsException becomes a result flag; any other failure from folder detection or
	/// the service test propagates. ToProfileInfo is called again after the try, so a TLS failure
	/// still returns the profile's settings with tlsError set.
	/// </summary>
	public static AutoConfigResult FinalizeProfile(ThunderbirdServer server, ProfileHost2 profileHost, string owner, string userName, string password, string mailbox, bool journalMailbox, bool ignoreSSLPolicyErrors)
	{
		bool tlsError;
		ImportProfileBase profile = ToProfile(server, profileHost, owner, userName, password, mailbox, journalMailbox, ignoreSSLPolicyErrors);
		try
		{
			var imapProfile = profile as ImapImportProfile;
			if(imapProfile != null)
			{
				// Sent-folder detection runs before the test, so the tested ProfileInfo already
				// carries the detected folders.
				DetectImapFolders(imapProfile);
			}
			ProfileInfo info = profile.ToProfileInfo();
			profileHost.Service.ProfileTest(info.Owner, info.Type, info.Connector, info.Properties, DebugLog.Enabled);
			tlsError = false;
		}
		catch(Rebex.Net.TlsException)
		{
			tlsError = true;
		}
		return new AutoConfigResult(profile.ToProfileInfo(), tlsError);
	}

	public static ImportProfileBase ToProfile(ThunderbirdServer server, ProfileHost2 profileHost, string owner, string userName, string password, string mailbox, bool journalMailbox, bool ignoreSSLPolicyErrors)
	{
		MailHostType hostType = server.GetMailHostType();
		// The port goes into the host string only when it differs from the protocol's default
		// port; otherwise the bare host name is stored.
		string host = server.Port != hostType.DefaultPort ? new ServerAddress(server.HostName, server.Port).ToString() : server.HostName;
		ImportProfileBase profile;
		// An explicit userName wins. Otherwise the server's username pattern is expanded from the
		// mailbox address.
		string user = userName != null ? userName : GetUserNameForIncomingServer(mailbox, server.UserNamePattern);
		if(journalMailbox)
		{
			profile = new ExchangeJournalImportProfile(profileHost) { UserName = user, Host = host, IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors, Protocol = hostType.Protocol };
		}
		else
		{
			// Google Mail and Outlook.com hosts are rejected with InvalidOperationException.
			// Journal mailboxes skip these checks.
			if(GoogleServerCheck.IsGoogleServer(server.HostName))
			{
				throw new InvalidOperationException("handle Google Mail mailboxes separately");
			}
			if(OutlookComServerCheck.IsOutlookComServer(server.HostName))
			{
				throw new InvalidOperationException("handle Outlook.com mailboxes separately");
			}
			switch(server.ServerType)
			{
				case ThunderbirdServerType.Pop3:
					profile = new Pop3Profile(profileHost) { UserName = user, Host = host, IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors, Protocol = server.GetMailHostType().Protocol, EmailAddress = mailbox };
					break;
				case ThunderbirdServerType.Imap:
					profile = new ImapImportProfile(profileHost) { UserName = user, Host = host, IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors, Protocol = server.GetMailHostType().Protocol, EmailAddress = mailbox, DisableAutomaticDetectionOfSentFolders = false };
					break;
				default:
					throw new InvalidOperationException("unknown ServerType: " + server.ServerType.ToString());
			}
		}
		profile.Owner = owner;
		profile.Password = password;
		return profile;
	}

	private static void DetectImapFolders(ImapImportProfile imapProfile)
	{
		FolderTree folders = imapProfile.GetSourceFolders();
		// A tree with exactly one child whose Key is null is treated as a wrapper root, and
		// matching continues one level down.
		if(folders.Folders.Count == 1 && folders.Folders[0].Key == null)
		{
			folders = folders.Folders[0];
		}
		// Clearing first makes the detected folders replace any existing sent folders rather than
		// add to them.
		imapProfile.SentFolders.Clear();
		// Names are compared exactly against SentFolderNames.Translations. Only the top level is
		// searched here, not deeper levels.
		imapProfile.SentFolders.AddRange(folders.Folders
			.Where(folder => Array.IndexOf(SentFolderNames.Translations, folder.Name) != -1)
			.Select(folder => folder.Path));
		// Direct children of INBOX are matched the same way and added as well.
		FolderTree inbox = folders.FindFolder("INBOX");
		if(inbox != null)
		{
			imapProfile.SentFolders.AddRange(inbox.Folders
				.Where(folder => Array.IndexOf(SentFolderNames.Translations, folder.Name) != -1)
				.Select(folder => folder.Path));
		}
	}

	/// <summary>
	/// Expands %EMAILADDRESS%, %EMAILLOCALPART% and %EMAILDOMAIN% in the pattern; any other %word%
	/// token and all text around tokens are copied unchanged. For mailbox name@domain, the pattern
	/// %EMAILLOCALPART% gives name and %EMAILDOMAIN% gives domain.
	/// </summary>
	public static string GetUserNameForIncomingServer(string mailbox, string userNamePattern)
	{
		int splitPosition = mailbox.IndexOf("@");
		string placeholderPattern = "%\\w+%";
		return Regex.Replace(userNamePattern, placeholderPattern, m =>
		{
			switch(m.Groups[0].Value)
			{
				case "%EMAILADDRESS%":
					return mailbox;
				case "%EMAILLOCALPART%":
					return mailbox.Substring(0, splitPosition);
				case "%EMAILDOMAIN%":
					return mailbox.Substring(splitPosition + 1);
				default:
					return m.Groups[0].Value;
			}
		}, RegexOptions.Singleline | RegexOptions.CultureInvariant);
	}
}

internal static class SentFolderNames
{
	/// <summary>
	/// Matched with Array.IndexOf, which uses case-sensitive string equality. That is why case
	/// variants such as Itens enviados and Itens Enviados need separate entries.
	/// </summary>
	public static readonly string[] Translations = new string[] { "Sent Items", "Sent", "Gesendete Elemente", "Gesendete Objekte", "Elementos enviados", "Éléments envoyés", "Küldemények", "Elküldött elemek", "Posta inviata", "Elementi inviati", "送信済みアイテム", "Verzonden items", "Elementy wysłane", "Wysłane elementy", "Itens enviados", "Itens Enviados", "Gönderilmiş Öğeler", "Gönderilen Öğeler", "Gönderilmiş öğeler", "已发送邮件", "已发送的邮件", "寄件備份" };
}
