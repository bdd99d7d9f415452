/*
 * Finds a mail server's Thunderbird-style autoconfig XML for an email address, picks one incoming
 * server from it and turns that into a mailbox profile. Discover chains ObtainConfigXmlFile
 * (download) and AnalyzeAutoConfigFile (choose the entry). AnalyzeConfig then builds the profile
 * through GetProfileFromAutoConfig and test-creates the mailbox. FillUsernamePattern expands the
 * entry's user name placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using RalviRio.Common.Types;

namespace RalviRio.Connectors.AutoConfig
{
	public sealed class ThunderbirdAutoConfig
	{
		public static ThunderbirdAutoConfigEntry Discover(string emailAddress)
		{
			XmlDocument xAnswer = ObtainConfigXmlFile(emailAddress);
			if (xAnswer != null)
			{
				return AnalyzeAutoConfigFile(xAnswer);
			}
			return null;
		}

		public static XmlDocument ObtainConfigXmlFile(string emailAddress)
		{
			string domain = emailAddress.Substring(emailAddress.IndexOf('@') + 1);
			List<string> urlsToCheck = new List<string>();

			// Mozilla Recommendation
			// https://developer.mozilla.org/en-US/docs/Mozilla/Thunderbird/Autoconfiguration
			urlsToCheck.Add("https://autoconfig." + domain + "/mail/config-v1.1.xml?emailaddress=" + Uri.EscapeDataString(emailAddress));
			urlsToCheck.Add("https://" + domain + "/.well-known/autoconfig/mail/config-v1.1.xml?emailaddress=" + Uri.EscapeDataString(emailAddress));
			// The third URL is the same well-known path without the query string.
			urlsToCheck.Add("https://" + domain + "/.well-known/autoconfig/mail/config-v1.1.xml");

			XmlDocument xAnswer = null;
			foreach (string url in urlsToCheck)
			{
				try
				{
					using (WebResponse webResponse = WebRequest.Create(url).GetResponse())
					{
						using (XmlReader xReader = XmlReader.Create(webResponse.GetResponseStream()))
						{
							XmlDocument xThisAnswer = new XmlDocument();
							xThisAnswer.Load(xReader);
							xAnswer = xThisAnswer;
							// The first URL that answers with loadable XML ends the search; each
							// failing URL is logged and the next one is tried. Null is returned
							// only if all three fail.
							break;
						}
					}
				}
				catch (Exception e)
				{
					RalviRio.Common.DebugLog.Warning("Failed descover Thunderbird config data via " + url, e);
				}
			}

			return xAnswer;
		}

		public static ThunderbirdAutoConfigEntry AnalyzeAutoConfigFile(XmlDocument xml)
		{
			// GetElementsByTagName matches at any depth, so nested incomingServer elements are
			// found too.
			XmlNodeList serverNodes = xml.GetElementsByTagName("incomingServer");

			ThunderbirdAutoConfigEntry bestAutoConfigItem = null;
			foreach (XmlNode serverNode in serverNodes)
			{
				try
				{
					// Nodes without a type attribute are skipped. An unknown type makes Enum.Parse
					// throw, which the catch below logs, and the node is skipped.
					if (serverNode.Attributes["type"] != null)
					{
						// Type
						RalviRio.Common.Types.AutoConfig.ThunderbirdServerType tbServerType =
							(RalviRio.Common.Types.AutoConfig.ThunderbirdServerType)Enum.Parse(typeof(RalviRio.Common.Types.AutoConfig.ThunderbirdServerType),
							serverNode.Attributes["type"].Value, true);

						// Defaults
						string tbHostName = null;
						// -1 marks a missing port. Port 0 still passes the completeness check
						// below.
						int tbPort = -1;
						RalviRio.Common.Types.AutoConfig.ThunderbirdSocketType? tbSocketType = null;
						string tbUsernamePattern = "%EMAILADDRESS%";

						foreach (XmlNode serverChildNode in serverNode.ChildNodes)
						{
							switch (serverChildNode.Name)
							{
								case "hostname":
									// An empty child element has no FirstChild, so reading its
									// value throws and the whole server node is dropped by the
									// catch.
									tbHostName = serverChildNode.FirstChild.Value;
									break;

								case "port":
									tbPort = int.Parse(serverChildNode.FirstChild.Value);
									break;

								case "socketType":
									tbSocketType = (RalviRio.Common.Types.AutoConfig.ThunderbirdSocketType)Enum.Parse(typeof(RalviRio.Common.Types.AutoConfig.ThunderbirdSocketType), serverChildNode.FirstChild.Value, true);
									break;

								case "username":
									tbUsernamePattern = serverChildNode.FirstChild.Value;
									break;
							}
						}

						// Is everything there?
						if ((tbHostName != null) && (tbPort >= 0) && (tbSocketType != null))
						{
							ThunderbirdAutoConfigEntry autoConfigItem = new ThunderbirdAutoConfigEntry(
								tbServerType,
								tbHostName,
								tbPort,
								(RalviRio.Common.Types.AutoConfig.ThunderbirdSocketType)tbSocketType,
								tbUsernamePattern);

							// Is item better than previous best alternative?
							if ((bestAutoConfigItem == null) || (bestAutoConfigItem.CompareTo(autoConfigItem) > 0))
							{
								// A candidate replaces the current best only when the best
								// compares greater than it. The entry that sorts first wins, and
								// on a tie the earlier node stays.
								bestAutoConfigItem = autoConfigItem;
							}
						}
					}
				}
				catch (Exception e)
				{
					RalviRio.Common.DebugLog.Warning("Could not analyze Thunderbird server node '" + serverNode + "'", e);
				}
			}

			return bestAutoConfigItem;
		}

		/// <summary>
		/// Only a Rebex TlsException is turned into the failed flag. Any other error from the
		/// mailbox creation propagates to the caller.
		/// </summary>
		public static ThunderbirdAutoConfigGuess AnalyzeConfig(ThunderbirdAutoConfigEntry config, Server server, string userName, string account, string password, string emailAddress, bool multiDrop, bool ignoreCertificateErrors)
		{
			Profile profile = GetProfileFromAutoConfig(config, server, userName, account, password, emailAddress, multiDrop, ignoreCertificateErrors);

			bool wasProfileCreationFailed;
			try
			{
				if (profile is ImapProfile)
				{
					correctImapProfile((ImapProfile)profile);
				}

				ProfileInfo profileInfo = profile.CreateProfileInfo();

				server.Service.CreateMailbox(profileInfo.Owner, profileInfo.Type, profileInfo.Connector, profileInfo.Properties, CallContext.Internal);

				wasProfileCreationFailed = false;
			}
			catch (Rebex.Net.TlsException)
			{
				wasProfileCreationFailed = true;
			}

			// CreateProfileInfo is called again here so a result also exists when the TLS failure
			// came before the first call. For IMAP it carries the sent folders corrected above.
			return new ThunderbirdAutoConfigGuess(profile.CreateProfileInfo(), wasProfileCreationFailed);
		}

		public static Profile GetProfileFromAutoConfig(ThunderbirdAutoConfigEntry config, Server server, string userName, string account, string password, string emailAddress, bool multiDrop, bool ignoreCertificateErrors)
		{
			ProtocolInfo protocol = config.GetProtocolInfo();

			// The port is written into the host only when it differs from the protocol's default.
			// With the default port, the host name stands alone.
			string hostFragment = config.Port != protocol.DefaultPort ? new IPv4AddressAndPort(config.HostName, config.Port).ToString() : config.HostName;

			// An explicit account name overrides the pattern from the config.
			string actualUserName = (account != null) ? account : ThunderbirdAutoConfig.FillUsernamePattern(emailAddress, config.UserNamePattern);

			Profile profile;
			// Multi-drop ignores the server type and takes only the protocol from the config.
			if (multiDrop)
			{
				profile = new MultiDropProfile(server) { UserName = actualUserName, Host = hostFragment, IgnoreSSLPolicyErrors = ignoreCertificateErrors, Protocol = protocol.Protocol };
			}
			else
			{
				if (config.ServerType == RalviRio.Common.Types.AutoConfig.ThunderbirdServerType.Pop3)
				{
					profile = new Pop3Profile(server) { UserName = actualUserName, Host = hostFragment, IgnoreSSLPolicyErrors = ignoreCertificateErrors, Protocol = config.GetProtocolInfo().Protocol, EmailAddress = emailAddress };
				}
				else if (config.ServerType == RalviRio.Common.Types.AutoConfig.ThunderbirdServerType.Imap)
				{
					if (OutlookDotComBlocker.IsOutlookDotComServer(config.HostName))
					{
						throw new InvalidOperationException(@"IMAP is not supported on personal Outlook.com accounts. Instead, RalviRio Server supports connecting via""Exchange Web Services"" (requires version 9.0 as servers accept web service connections from 16/02/2016 only).");
					}

					profile = new ImapProfile(server) { UserName = actualUserName, Host = hostFragment, IgnoreSSLPolicyErrors = ignoreCertificateErrors, Protocol = config.GetProtocolInfo().Protocol, EmailAddress = emailAddress, DisableAutomaticDetectionOfSentFolders = false };
				}
				else
				{
					throw new InvalidOperationException("Invalid server type: " + config.ServerType);
				}
			}

			// Owner and password are set after every branch, so all profile kinds get them.
			profile.Owner = userName;
			profile.Password = password;

			return profile;
		}

		private static void correctImapProfile(ImapProfile profile)
		{
			GenericFolder rootFolder = profile.GetImportFolders();
			// A root holding a single folder with a null Key is stepped into, so its children are
			// treated as the top level.
			if ((rootFolder.Folders.Count == 1) && (rootFolder.Folders[0].Key == null))
			{
				rootFolder = rootFolder.Folders[0];
			}

			// The sent folder list is replaced, not merged. It takes top-level folders whose name
			// exactly matches a listed common name.
			profile.SentFolders.Clear();
			profile.SentFolders.AddRange(
				from f in rootFolder.Folders
				where Array.IndexOf(OftenCommonImapSentFolderNames.Names, f.Name) != -1
				select f.Path);

			// Children of INBOX are checked as well, for servers that nest the sent folder there.
			GenericFolder inboxFolder = rootFolder.FirstMatchingFolder(@"INBOX");
			if (inboxFolder != null)
			{
				profile.SentFolders.AddRange(
					from f in inboxFolder.Folders
					where Array.IndexOf(OftenCommonImapSentFolderNames.Names, f.Name) != -1
					select f.Path);
			}
		}

		public static string FillUsernamePattern(string account, string usernamePattern)
		{
			int atIndex = account.IndexOf('@');
			return Regex.Replace(usernamePattern, @"%\w+%", delegate(Match m)
			{
				switch (m.Groups[0].Value)
				{
					case "%EMAILADDRESS%":
						return account;
					case "%EMAILLOCALPART%":
						return account.Substring(0, atIndex);
					case "%EMAILDOMAIN%":
						return account.Substring(atIndex + 1);
					default:
						return m.Groups[0].Value;
				}
			}, RegexOptions.Singleline | RegexOptions.CultureInvariant);
		}
	}
}
