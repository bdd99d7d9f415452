/*
 * Finds mail server settings for an address from autoconfig XML and turns them into an import
 * profile. AutoConfig fetches the XML from up to three URLs derived from the address's domain and
 * picks the preferred incoming server among the complete entries. ToProfile maps that server to a
 * journal, POP3 or IMAP profile, with the user name expanded from the server's pattern.
 * FinalizeProfile builds the profile, detects IMAP sent folders and runs the service's profile
 * test, reporting a TLS failure as a flag rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using RalviRio.Common.Types;
using RalviRio.Common.Types.AutoConfig;
using System.Text.RegularExpressions;
using RalviRio.Common;

internal sealed class ThunderbirdAutoConfig2 {
    /// <summary>
    /// Returns null when no URL gives readable XML, and also when the XML holds no complete
    /// incoming server.
    /// </summary>
    public static ThunderbirdAutoConfig AutoConfig( string mailbox ) {
        XmlDocument document = LoadAutoConfigXml( mailbox );
        if( document != null) {
            return GetProfileFromThunderbirdAutoconfigXml( document );
        } else {
            return null;
        }
    }

    public static XmlDocument LoadAutoConfigXml( string emailAddress ) {
        // The domain is everything after the first '@'. Without an '@', IndexOf gives -1, the
        // start becomes 0, and the whole string is used as the domain.
        string domain = emailAddress.Substring( emailAddress.IndexOf( '@' ) + 1 );

        // The URLs are tried in this order: the public autoconfig database, the domain's
        // autoconfig host, then the domain's well-known path. The first one that loads wins.
        List<string> urls = new List<string>();
        urls.Add( "https://autoconfig.thunderbird.net/v1.1/" + domain );
        urls.Add( "https://autoconfig." + domain + "/mail/config-v1.1.xml?emailaddress=" + Uri.EscapeDataString( emailAddress ) );
        urls.Add( "https://" + domain + "/.well-known/autoconfig/mail/config-v1.1.xml" );

        XmlDocument result = null;
        foreach( string url in urls ) {
            try {
                using( WebResponse response = WebRequest.Create( url ).GetResponse() ) {
                    using( XmlReader reader = XmlReader.Create( response.GetResponseStream() ) ) {
                        XmlDocument doc = new XmlDocument();
                        doc.Load( reader );
                        result = doc;
                    }
                }
                // This break is reached only after a successful load. Any exception (request, HTTP
                // or XML) is logged and the next URL is tried, and if all of them fail the result
                // stays null.
                break;
            } catch( Exception ex ) {
                Logger.Exception( "Unable to load Thunderbird autoconfig XML from URL " + url, ex );
            }
        }

        return result;
    }

    public static ThunderbirdAutoConfig GetProfileFromThunderbirdAutoconfigXml( XmlDocument doc ) {
        XmlNodeList incomingServerNodes = doc.GetElementsByTagName( "incomingServer" );
        ThunderbirdAutoConfig server = null;
        foreach( XmlNode node in incomingServerNodes ) {
            try {
                XmlAttribute typeAttr = node.Attributes["type"];
                if( typeAttr != null) {
                    // The type is matched to the enum ignoring case, so "imap" gives Imap. An
                    // unknown type throws, and the catch below skips that element.
                    ThunderbirdServerType serverType = (ThunderbirdServerType) Enum.Parse( typeof( ThunderbirdServerType ), typeAttr.Value, true );
                    string hostName = null;
                    // A port of -1 and a null security mean that the value was not given. An entry
                    // is built only when the host, port and socketType are all present.
                    int port = -1;
                    ConnectionSecurity? security = null;
                    // Used as the user name pattern when the element has no username child.
                    string userNamePattern = "%EMAILADDRESS%";

                    foreach( XmlNode childNode in node.ChildNodes ) {
                        switch( childNode.Name) {
                            case "hostname":
                                // An empty element has no FirstChild, so the read throws and the
                                // whole server element is skipped.
                                hostName = childNode.FirstChild.Value;
                                break;
                            case "port":
                                // A port that is not a number throws here and drops this server
                                // element.
                                port = Int32.Parse( childNode.FirstChild.Value );
                                break;
                            case "socketType":
                                // The socketType text is mapped by name onto ConnectionSecurity,
                                // ignoring case. A value with no matching member throws and skips
                                // the server.
                                security = (ConnectionSecurity) Enum.Parse( typeof( ConnectionSecurity ), childNode.FirstChild.Value, true );
                                break;
                            case "username":
                                userNamePattern = childNode.FirstChild.Value;
                                break;
                        }
                    }

                    if( hostName != null && port >= 0 && security.HasValue) {
                        ThunderbirdAutoConfig newEntry = new ThunderbirdAutoConfig( serverType, hostName, port, security.Value, userNamePattern );
                        // CompareTo above 0 means the kept entry sorts after the new one. The
                        // entry that sorts first is kept, and on a tie the earlier element stays.
                        if( server == null || server.CompareTo( newEntry ) > 0) {
                            server = newEntry;
                        }
                    }
                }
            } catch( Exception ex ) {
                Logger.Exception( "Error in Thunderbird data (" + node + "): ", ex );
            }
        }
        return server;
    }

    /// <summary>
    /// Only Rebex TLS failures are caught. Any other error from folder detection or the profile
    /// test propagates to the caller.
    /// </summary>
    public static EwsAutoConfig FinalizeProfile( ThunderbirdAutoConfig server, IServerContext profileHost, string owner, string userName, string password, string mailbox, bool journalMailbox, bool ignoreSSLPolicyErrors ) {
        bool adjustConfigHintPort443 = false;
        ImportProfile2 profile = ToProfile( server, profileHost, owner, userName, password, mailbox, journalMailbox, ignoreSSLPolicyErrors );
        try {
            if( profile is ImapImportProfile ) {
                // Sent folders are detected before the test, so the tested properties already
                // include them.
                DetectImapFolders( (ImapImportProfile) profile );
            }
            ProfileInfo info = profile.ToProfileInfo();
            profileHost.Service.ProfileTest( info.Owner, info.Type, info.Connector, info.Properties, DebugLog.Enabled );

        } catch( Rebex.Net.TlsException ) {
            adjustConfigHintPort443 = true;
        }
        // The profile info is built again from the profile, so the result carries the detected
        // folders even when the test failed with a TLS error.
        return new EwsAutoConfig( profile.ToProfileInfo(), adjustConfigHintPort443 );
    }

    public static ImportProfile2 ToProfile( ThunderbirdAutoConfig server, IServerContext profileHost, string owner, string userName, string password, string mailbox, bool journalMailbox, bool ignoreSSLPolicyErrors ) {
        MailHostType mailHostType = server.GetMailHostType();
        // The port is kept only when it differs from the protocol's default. On the default port
        // the plain host name is used; otherwise the host and port are combined by
        // HostPortAddress.
        string serverName = server.Port != mailHostType.DefaultPort ? new HostPortAddress( server.HostName, server.Port ).ToString() : server.HostName;

        ImportProfile2 profile;
        // An explicit user name wins. Only a null one is computed from the server's pattern, e.g.
        // %EMAILLOCALPART% becomes the part before '@'.
        string computedUserName = userName ?? GetUserNameForIncomingServer( mailbox, server.UserNamePattern );
        if( journalMailbox) {
            // A journal mailbox gets this profile whatever the server type is. Its protocol is the
            // one mapped from the server's host type.
            profile = new ExchangeJournalImportProfile( profileHost) { UserName = computedUserName, Host = serverName, IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors, Protocol = mailHostType.Protocol};
        } else {
            // Google and Outlook.com hosts are rejected with an exception, so this method never
            // builds a plain POP3 or IMAP profile for them.
            if( GoogleHostDetector.IsGoogleServer( server.HostName ) ) {
                throw new InvalidOperationException( "handle Google Mail mailboxes separately" );
            }
            if( OutlookComAuthorization.IsOutlookComServer( server.HostName ) ) {
                throw new InvalidOperationException( "handle Outlook.com mailboxes separately");
            }
            // Only POP3 and IMAP servers are accepted; any other type throws.
            switch( server.ServerType ) {
                case ThunderbirdServerType.Pop3:
                    profile = new Pop3ImportProfile( profileHost) { UserName = computedUserName, Host = serverName, IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors, Protocol = server.GetMailHostType().Protocol, EmailAddress = mailbox };
                    break;
                case ThunderbirdServerType.Imap:
                    profile = new ImapImportProfile( profileHost) { UserName = computedUserName, Host = serverName, IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors, Protocol = server.GetMailHostType().Protocol, EmailAddress = mailbox, DisableAutomaticDetectionOfSentFolders = false };
                    break;
                default:
                    throw new InvalidOperationException( "unknown ServerType: " + server.ServerType.ToString() );
            }
        }
        // The owner and password are set after the switch, so every profile branch gets them.
        profile.Owner = owner;
        profile.Password = password;
        return profile;
    }

    private static void DetectImapFolders( ImapImportProfile imapProfile ) {
        FolderNode folders = imapProfile.GetSourceFolders();

        // When the tree has a single child with a null Key, that child is treated as the root, one
        // level down.
        if( folders.Folders.Count == 1 && folders.Folders[0].Key == null) {
            folders = folders.Folders[0];
        }

        // The list is cleared first, so the sent folders come only from this detection.
        imapProfile.SentFolders.Clear();
        // A top-level folder counts as a sent folder when its name exactly equals an entry of
        // MailFolderTranslations.Translations. Such folders are added by their path.
        imapProfile.SentFolders.AddRange( Enumerable.Select( Enumerable.Where( folders.Folders, delegate( FolderNode folder ) {
            return Array.IndexOf( MailFolderTranslations.Translations, folder.Name ) != -1;
        } ), delegate( FolderNode folder ) {
             return folder.Path;
        } ) );

        // The children of INBOX are checked with the same rule. Their paths are added after the
        // top-level ones.
        FolderNode inbox = folders.FindFolder( "INBOX" );
        if(inbox != null) {
            imapProfile.SentFolders.AddRange( Enumerable.Select( Enumerable.Where( inbox.Folders, delegate( FolderNode folder ) {
                return Array.IndexOf( MailFolderTranslations.Translations, folder.Name ) != -1;
            }), delegate( FolderNode folder ) {
                 return folder.Path;
            }));
        }
    }

    /// <summary>
    /// For mailbox "a@b", %EMAILLOCALPART% becomes "a", %EMAILDOMAIN% becomes "b" and
    /// %EMAILADDRESS% becomes "a@b". Any other %word% is left as it stands. Without an '@', the
    /// local-part case throws, because Substring gets a length of -1.
    /// </summary>
    public static string GetUserNameForIncomingServer( string mailbox, string userNamePattern ) {
        int splitPosition = mailbox.IndexOf( "@" );
        string pattern = @"%\w+%";
        return Regex.Replace( userNamePattern, pattern, delegate( Match m ) {
            switch( m.Groups[0].Value) {
                case "%EMAILADDRESS%":
                    return mailbox;
                case "%EMAILLOCALPART%":
                    return mailbox.Substring( 0, splitPosition );
                case "%EMAILDOMAIN%":
                    return mailbox.Substring( splitPosition + 1 );
                default:
                    return m.Groups[0].Value;
            }
        }, RegexOptions.Singleline | RegexOptions.CultureInvariant );
    }
}
