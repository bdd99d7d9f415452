/*
 * The IceWarp Server directory backend DirectoryServiceRouter and ArchiveFileGroupManager name.
 * It speaks IceWarp's XML administration API over HTTP(S)
 * (POST <server>/icewarpapi/, <iq><query xmlns="admin:iq:rpc"><commandname>…</commandname>
 * <commandparams>…</commandparams></query></iq>; a session id comes back from "authenticate").
 * Users and groups are the accounts of the server's domains (account type 0: user, 7: group).
 * Settings (plainest form): public.ldap.icewarp.url, .userName, .password, .ignoreSslPolicyErrors,
 * .groups (comma-separated group addresses: only their members).
 * Messages: SR.IceWarpUnexpectedResponse (an error or unreadable answer), SR.IceWarpVersionTooOld.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

using RalviRio.Common.Types;

/// <summary>
/// Reads users and groups from an IceWarp server through its XML RPC interface and checks a user's
/// password. Every public entry builds a Session, whose Call wraps one command in an iq/query
/// envelope, posts it and keeps the session id the server returns so later calls carry it; Login
/// must therefore run before any other command. Open also checks the settings and rejects servers
/// older than MinVersion. GetAccounts walks every domain and flattens each account into a plain
/// account element (email, name, aliases), which GetUserList filters by group membership and
/// GetGroups turns into DirectoryGroup entries.
/// </summary>
internal static class IceWarpDirectory
{
    /// <summary>
    /// Servers whose reported version parses below 11.0 are refused by Open; a version string that
    /// cannot be parsed is let through.
    /// </summary>
    static readonly Version MinVersion = new Version(11, 0);
    /// <summary>
    /// Every element of a request and of the answer's query lives in this namespace, so every
    /// lookup on an answer must use it.
    /// </summary>
    static readonly XNamespace Rpc = "admin:iq:rpc";

    /// <summary>
    /// Only tries the login: any failure, a wrong password or an unreachable server alike, is
    /// logged and reported as false, and no version or settings check is made.
    /// </summary>
    public static bool Authenticate(PropertyBag prop, string userEmail, string password)
    {
        var session = new Session(prop);
        try
        {
            session.Login(userEmail, password);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Exception($"{nameof(IceWarpDirectory)}.{nameof(Authenticate)}", ex);
            return false;
        }
    }

    public static List<DirectoryUser> GetUserList(PropertyBag prop)
    {
        Session session = Open(prop);
        // The configured group addresses, lowercased; a missing or empty setting yields no groups
        // and so no filter.
        var groups = new List<string>(StringNormalizer.SafeSplit(prop["public.ldap.icewarp.groups"] ?? string.Empty, ','))
            .Select(g => g.ToLowerInvariant()).ToList();
        HashSet<string> members = null;
        if (groups.Count > 0)
        {
            // Members compare case-insensitively, so a list entry in any case still matches the
            // lowercased account email.
            members = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string group in groups)
            {
                // Each group's member list is a text property; entries separated by line breaks,
                // semicolons or commas are trimmed and merged into one set across all groups.
                string list = session.GetAccountProperty(group, "M_ListFile_Contents") ?? string.Empty;
                members.UnionWith(list.Split(new[] { '\r', '\n', ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(m => m.Trim()));
            }
        }

        var result = new List<DirectoryUser>();
        foreach (XElement account in session.GetAccounts(0))
        {
            // Lowercased so it matches the member set and serves as both user name and first SMTP
            // address.
            string email = ((string)account.Element("email"))?.ToLowerInvariant();
            // With a group filter, accounts in none of the listed groups are skipped; without one,
            // every type 0 account is kept.
            if (email == null || (members != null && !members.Contains(email)))
            {
                continue;
            }
            var addresses = new List<string> { email };
            // The part after '@', appended to aliases that are given without a domain.
            string domain = email.Substring(email.IndexOf('@') + 1);
            foreach (string alias in ((string)account.Element("aliases") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // An alias x on an account in domain d becomes x@d, while full addresses keep
                // their own domain; duplicates are dropped, so the primary email stays first.
                string address = (alias.Contains("@") ? alias : alias + "@" + domain).Trim().ToLowerInvariant();
                if (!addresses.Contains(address))
                {
                    addresses.Add(address);
                }
            }
            result.Add(new DirectoryUser { UserName = email, FullName = StringNormalizer.Normalize((string)account.Element("name")), SmtpAddresses = addresses.ToArray() });
        }
        return result;
    }

    public static DirectoryGroup[] GetGroups(PropertyBag prop)
    {
        Session session = Open(prop);
        var result = new List<DirectoryGroup>();
        foreach (XElement account in session.GetAccounts(7))
        {
            result.Add(new DirectoryGroup((string)account.Element("email"), StringNormalizer.Normalize((string)account.Element("name")), null));
        }
        // Sorting uses DirectoryGroup's own comparison, so the result does not depend on the order
        // of domains on the server.
        result.Sort();
        return result.ToArray();
    }

    static Session Open(PropertyBag prop)
    {
        string userName = prop["public.ldap.icewarp.userName"];
        string password = prop.ReadPassword("public.ldap.icewarp.password");
        // The URL, account and password must all be present before any network call is made.
        if (prop["public.ldap.icewarp.url"] == null || userName == null || password == null)
        {
            throw new Exception(SR.LdapSettingsIncomplete);
        }
        var session = new Session(prop);
        session.Login(userName, password);
        // Runs after Login so the request already carries the session id.
        string version = session.Call("getversion", null).Element(Rpc + "result")?.Value;
        Version parsed;
        // Only leading digits and dots count: "12.0.1 build" gives 12.0.1 and passes, "10.4" is
        // below 11.0 and throws, and text with no leading digits fails TryParse and is accepted.
        if (version != null && Version.TryParse(new string(version.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()).Trim('.'), out parsed) && parsed < MinVersion)
        {
            throw new Exception(SR.IceWarpVersionTooOld(version, MinVersion.ToString()));
        }
        return session;
    }

    sealed class Session
    {
        readonly string _url;
        readonly bool _ignoreSslPolicyErrors;
        /// <summary>
        /// Session id from the last answer that carried one; while it is null, requests go out
        /// without a sid attribute.
        /// </summary>
        string _sid;

        public Session(PropertyBag prop)
        {
            _url = prop["public.ldap.icewarp.url"];
            if (_url != null && !_url.Contains("://"))
            {
                _url = "https://" + _url;
            }
            if (_url != null && !_url.TrimEnd('/').EndsWith("/icewarpapi", StringComparison.OrdinalIgnoreCase))
            {
                _url = _url.TrimEnd('/') + "/icewarpapi/";
            }
            // A missing setting means certificate errors are not ignored.
            _ignoreSslPolicyErrors = prop.ReadBoolean("public.ldap.icewarp.ignoreSslPolicyErrors") ?? false;
        }

        public void Login(string email, string password)
        {
            XElement query = Call("authenticate", new XElement("commandparams",
                new XElement("email", email), new XElement("password", password),
                new XElement("digest", ""), new XElement("authtype", "0"), new XElement("persistentlogin", "0")));
            // Only a result of exactly "1" counts as success; any other result text, or none,
            // throws with that text or the command name.
            if ((string)query.Element(Rpc + "result") != "1")
            {
                throw new Exception(SR.IceWarpUnexpectedResponse((string)query.Element(Rpc + "result") ?? "authenticate"));
            }
        }

        /// <summary>The accounts of every domain with the given account type (email, name, aliases).</summary>
        public IEnumerable<XElement> GetAccounts(int type)
        {
            XElement domains = Call("getdomainsinfolist", new XElement("commandparams",
                new XElement("filter", new XElement("namemask", "")), new XElement("offset", "0"), new XElement("count", "0")));
            // Domain names are collected into a list before the per-domain calls start, and items
            // without a name are skipped.
            foreach (string domain in domains.Descendants(Rpc + "item").Select(d => (string)d.Element(Rpc + "name")).Where(d => d != null).ToList())
            {
                // The type mask is a bit flag: type 0 sends 1, type 7 sends 1 << 7 = 128.
                XElement accounts = Call("getaccountsinfolist", new XElement("commandparams",
                    new XElement("domainstr", domain),
                    new XElement("filter", new XElement("namemask", ""), new XElement("typemask", (1 << type).ToString())),
                    new XElement("offset", "0"), new XElement("count", "0")));
                foreach (XElement item in accounts.Descendants(Rpc + "item"))
                {
                    // Without an email element the address is built from the account name and the
                    // domain.
                    string email = (string)item.Element(Rpc + "email") ?? (string)item.Element(Rpc + "name") + "@" + domain;
                    // The flattened element has no namespace; aliases come from the list answer
                    // or, when absent, from one extra property call per account, made lazily while
                    // the caller enumerates.
                    yield return new XElement("account",
                        new XElement("email", email),
                        new XElement("name", (string)item.Element(Rpc + "fullname") ?? (string)item.Element(Rpc + "displayname")),
                        new XElement("aliases", (string)item.Element(Rpc + "aliaslist") ?? GetAccountProperty(email, "A_AliasList")));
                }
            }
        }

        public string GetAccountProperty(string email, string property)
        {
            XElement query = Call("getaccountproperties", new XElement("commandparams",
                new XElement("accountemail", email),
                new XElement("accountpropertylist", new XElement("item", new XElement("propname", property)))));
            // The first val element's text is the value; null when the answer has none.
            return query.Descendants(Rpc + "val").Select(v => v.Value).FirstOrDefault();
        }

        /// <summary>Runs one command; the answer's query element, or an Exception when the server answers with an error.</summary>
        public XElement Call(string command, XElement parameters)
        {
            // The envelope is iq, then query, then commandname, with the sid attribute on iq once
            // a session exists.
            var iq = new XElement("iq", new XElement(Rpc + "query", new XElement(Rpc + "commandname", command)));
            if (_sid != null)
            {
                iq.SetAttributeValue("sid", _sid);
            }
            if (parameters != null)
            {
                // Callers build parameters without a namespace; this renames each of their
                // elements in place into Rpc before they are attached.
                foreach (XElement e in parameters.DescendantsAndSelf())
                {
                    e.Name = Rpc + e.Name.LocalName;
                }
                iq.Element(Rpc + "query").Add(parameters);
            }
            var request = (HttpWebRequest)WebRequest.Create(_url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=UTF-8";
            // Certificate checking follows the ignoreSslPolicyErrors setting through the shared
            // helper.
            request.ServerCertificateValidationCallback = CertificateHelper.GetExternalRemoteCertificateValidationCallback(_ignoreSslPolicyErrors);
            byte[] body = Encoding.UTF8.GetBytes(iq.ToString(SaveOptions.DisableFormatting));
            using (Stream s = request.GetRequestStream())
            {
                s.Write(body, 0, body.Length);
            }
            XElement answer;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // The whole answer is read and parsed at once; a body that is not XML throws from
                // Parse.
                answer = XElement.Parse(reader.ReadToEnd());
            }
            // An error answer throws with the error's uid attribute, else its text, else the
            // command name.
            if ((string)answer.Attribute("type") == "error")
            {
                XElement error = answer.Descendants().FirstOrDefault(e => e.Name.LocalName == "error");
                throw new Exception(SR.IceWarpUnexpectedResponse((string)error?.Attribute("uid") ?? error?.Value ?? command));
            }
            // A new sid replaces the old one; answers without one keep the current session.
            _sid = (string)answer.Attribute("sid") ?? _sid;
            XElement result = answer.Element(Rpc + "query");
            // An answer without a query element is reported as unexpected as well.
            if (result == null)
            {
                throw new Exception(SR.IceWarpUnexpectedResponse(command));
            }
            return result;
        }
    }
}
