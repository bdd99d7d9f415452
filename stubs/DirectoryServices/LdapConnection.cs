/*
 * Stand-in for the LDAP client of System.DirectoryServices.Protocols (LdapConnection with its session options, bind,
 * search requests and responses, the paged-results controls, LdapException/DirectoryOperationException), whose Mono
 * build throws NotImplementedException. The work is done by Mono's Novell.Directory.Ldap. Only the members that
 * LdapConnectionHolder, LdapGeneric and ActiveDirectorySupport call; Negotiate is a simple bind with the given name
 * (Novell's client has no SASL GSSAPI/NTLM), connection errors report 81 (server down) as the Windows client does.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Novell.Directory.Ldap.Asn1;
using Nldap = Novell.Directory.Ldap;

namespace System.DirectoryServices.Protocols
{
    public enum AuthType { Anonymous = 0, Basic = 1, Negotiate = 2 }

    public enum SearchScope { Base = 0, OneLevel = 1, Subtree = 2 }

    /// <summary>
    /// Only two codes are named here, so any other code cast into this enum prints as a number. The
    /// platform enum names each LDAP result code.
    /// </summary>
    public enum ResultCode { Success = 0, NoSuchObject = 32 }

    public delegate bool VerifyServerCertificateCallback(LdapConnection connection, X509Certificate certificate);

    public class LdapException : Exception
    {
        public LdapException(int errorCode, string message, Exception inner = null) : base(message, inner) { ErrorCode = errorCode; }
        public int ErrorCode { get; }
    }

    public class DirectoryOperationException : Exception
    {
        public DirectoryOperationException(DirectoryResponse response, string message, Exception inner) : base(message, inner) { Response = response; }
        public DirectoryResponse Response { get; }
    }

    public class LdapDirectoryIdentifier
    {
        internal readonly string Server;
        internal readonly int Port;

        /// <summary>
        /// This stub ignores the last two arguments, so connectionless never switches to UDP as it
        /// does in the platform class.
        /// </summary>
        public LdapDirectoryIdentifier(string server, int portNumber, bool fullyQualifiedDnsHostName, bool connectionless)
        {
            Server = server;
            Port = portNumber;
        }
    }

    public class DirectoryControl
    {
        public DirectoryControl(string type, byte[] value, bool isCritical) { Type = type; Value = value; IsCritical = isCritical; }
        public string Type { get; }
        public bool IsCritical { get; }
        internal byte[] Value;
    }

    public class PageResultRequestControl : DirectoryControl
    {
        internal const string Oid = "1.2.840.113556.1.4.319";
        public PageResultRequestControl(int pageSize) : base(Oid, null, true) { PageSize = pageSize; }
        public int PageSize { get; }
        public byte[] Cookie { get; set; } = new byte[0];

        internal byte[] Encode()
        {
            var value = new Asn1Sequence();
            value.add(new Asn1Integer(PageSize));
            value.add(new Asn1OctetString(LdapConnection.Signed(Cookie)));
            return LdapConnection.Unsigned(value.getEncoding(new LBEREncoder()));
        }
    }

    public class PageResultResponseControl : DirectoryControl
    {
        internal PageResultResponseControl(byte[] value, bool isCritical) : base(PageResultRequestControl.Oid, value, isCritical)
        {
            var sequence = (Asn1Sequence)new LBERDecoder().decode(LdapConnection.Signed(value));
            Cookie = LdapConnection.Unsigned(((Asn1OctetString)sequence.get_Renamed(1)).byteValue());
        }
        public byte[] Cookie { get; }
    }

    public class DirectoryControlCollection : Collection<DirectoryControl> { }

    public abstract class DirectoryRequest
    {
        public DirectoryControlCollection Controls { get; } = new DirectoryControlCollection();
    }

    public class SearchRequest : DirectoryRequest
    {
        public SearchRequest(string distinguishedName, string ldapFilter, SearchScope searchScope, params string[] attributeList)
        {
            DistinguishedName = distinguishedName;
            Filter = ldapFilter;
            Scope = searchScope;
            Attributes = attributeList;
        }
        public string DistinguishedName { get; }
        public string Filter { get; }
        public SearchScope Scope { get; }
        public string[] Attributes { get; }
    }

    public abstract class DirectoryResponse
    {
        public ResultCode ResultCode { get; internal set; }
        public DirectoryControl[] Controls { get; internal set; } = new DirectoryControl[0];
    }

    public class SearchResponse : DirectoryResponse
    {
        public SearchResultEntryCollection Entries { get; internal set; }
    }

    public class SearchResultEntryCollection : ReadOnlyCollection<SearchResultEntry>
    {
        internal SearchResultEntryCollection(IList<SearchResultEntry> list) : base(list) { }
    }

    public class SearchResultEntry
    {
        internal SearchResultEntry(string distinguishedName) { DistinguishedName = distinguishedName; }
        public string DistinguishedName { get; }
        public SearchResultAttributeCollection Attributes { get; } = new SearchResultAttributeCollection();
    }

    public class SearchResultAttributeCollection
    {
        internal readonly Dictionary<string, DirectoryAttribute> Items = new Dictionary<string, DirectoryAttribute>(StringComparer.OrdinalIgnoreCase);

        public DirectoryAttribute this[string attributeName]
        {
            get { return Items.TryGetValue(attributeName, out DirectoryAttribute attribute) ? attribute : null; }
        }
    }

    /// <summary>An attribute's values: a string where the value is UTF-8 text, else its bytes.</summary>
    public class DirectoryAttribute
    {
        static readonly Encoding Utf8 = new UTF8Encoding(false, true);
        readonly List<byte[]> _values = new List<byte[]>();

        internal DirectoryAttribute(string name, IEnumerable<byte[]> values) { Name = name; _values.AddRange(values); }
        public string Name { get; }
        public int Count { get { return _values.Count; } }

        public object this[int index]
        {
            get
            {
                try { return Utf8.GetString(_values[index]); }
                catch (DecoderFallbackException) { return _values[index]; }
            }
        }
    }

    public class LdapSessionOptions
    {
        readonly LdapConnection _connection;
        internal LdapSessionOptions(LdapConnection connection) { _connection = connection; }

        public int ProtocolVersion { get; set; } = 3;
        public bool SecureSocketLayer { get; set; }
        public VerifyServerCertificateCallback VerifyServerCertificate { get; set; }

        public void StartTransportLayerSecurity(DirectoryControlCollection controls)
        {
            // This stub ignores the controls, while the platform sends them with the StartTLS
            // request. The connection is opened first here if it is not open yet.
            _connection.Run(() => { _connection.Connect(); _connection.Client.startTLS(); });
        }
    }

    public class LdapConnection : IDisposable
    {
        readonly LdapDirectoryIdentifier _identifier;
        internal readonly Nldap.LdapConnection Client = new Nldap.LdapConnection();

        public LdapConnection(LdapDirectoryIdentifier identifier)
        {
            _identifier = identifier;
            SessionOptions = new LdapSessionOptions(this);
        }

        public AuthType AuthType { get; set; } = AuthType.Negotiate;
        public LdapSessionOptions SessionOptions { get; }

        public void Bind(NetworkCredential credential)
        {
            Run(() =>
            {
                Connect();
                // With Negotiate and a null credential the platform binds as the user the process
                // runs as, while this stub binds anonymously in that case.
                if (AuthType == AuthType.Anonymous || credential == null)
                    Client.Bind(SessionOptions.ProtocolVersion, null, (string)null);
                else
                    Client.Bind(SessionOptions.ProtocolVersion, credential.UserName, credential.Password);
            });
        }

        public DirectoryResponse SendRequest(DirectoryRequest request)
        {
            return SendRequest(request, TimeSpan.Zero);
        }

        public DirectoryResponse SendRequest(DirectoryRequest request, TimeSpan requestTimeout)
        {
            var search = request as SearchRequest;
            // Only searches are carried out in this stub. Add, modify, delete, compare and the
            // other requests, which the platform sends, throw NotSupportedException here.
            if (search == null)
                throw new NotSupportedException(request.GetType().Name + " is not supported.");
            var response = new SearchResponse();
            var entries = new List<SearchResultEntry>();
            var constraints = new Nldap.LdapSearchConstraints { MaxResults = 0, TimeLimit = (int)requestTimeout.TotalMilliseconds };
            var controls = new List<Nldap.LdapControl>();
            foreach (DirectoryControl control in search.Controls)
            {
                byte[] value = control is PageResultRequestControl paging ? paging.Encode() : control.Value;
                controls.Add(new Nldap.LdapControl(control.Type, control.IsCritical, Signed(value)));
            }
            constraints.setControls(controls.ToArray());
            try
            {
                Run(() =>
                {
                    Connect();
                    Nldap.LdapSearchResults results = Client.Search(search.DistinguishedName ?? "", (int)search.Scope,
                        search.Filter ?? "(objectClass=*)", search.Attributes, false, constraints);
                    while (results.hasMore())
                    {
                        Nldap.LdapEntry found;
                        try { found = results.next(); }
                        catch (Nldap.LdapReferralException) { continue; } // continuation references are not followed
                        var entry = new SearchResultEntry(found.DN);
                        foreach (Nldap.LdapAttribute attribute in found.getAttributeSet())
                            entry.Attributes.Items[attribute.Name] = new DirectoryAttribute(attribute.Name, Array.ConvertAll(attribute.ByteValueArray, Unsigned));
                        entries.Add(entry);
                    }
                    response.Controls = Array.ConvertAll(results.ResponseControls ?? new Nldap.LdapControl[0], c => c.ID == PageResultRequestControl.Oid
                        ? new PageResultResponseControl(Unsigned(c.getValue()), c.Critical)
                        : new DirectoryControl(c.ID, Unsigned(c.getValue()), c.Critical));
                });
            }
            catch (LdapException ex) when (ex.ErrorCode != 81 && ex.ErrorCode != 85)
            {
                response.ResultCode = (ResultCode)ex.ErrorCode;
                throw new DirectoryOperationException(response, ex.Message, ex);
            }
            response.Entries = new SearchResultEntryCollection(entries);
            return response;
        }

        public void Dispose()
        {
            if (Client.Connected)
                Client.Disconnect();
        }

        internal void Connect()
        {
            if (Client.Connected)
                return;
            Client.SecureSocketLayer = SessionOptions.SecureSocketLayer;
            VerifyServerCertificateCallback verify = SessionOptions.VerifyServerCertificate;
            if (verify != null)
                Client.UserDefinedServerCertValidationDelegate += (certificate, errors) => verify(this, certificate);
            Client.Connect(_identifier.Server, _identifier.Port);
        }

        /// <summary>Runs a call of the Novell client, its errors as this namespace's LdapException.</summary>
        internal void Run(Action call)
        {
            try
            {
                call();
            }
            catch (Nldap.LdapException ex)
            {
                int code = ex.ResultCode == Nldap.LdapException.CONNECT_ERROR || ex.ResultCode == Nldap.LdapException.SERVER_DOWN ? 81 : ex.ResultCode;
                string message = string.IsNullOrEmpty(ex.LdapErrorMessage) ? ex.Message : ex.Message + ": " + ex.LdapErrorMessage;
                throw new LdapException(code, message, ex);
            }
        }

        internal static byte[] Unsigned(sbyte[] value)
        {
            if (value == null)
                return null;
            var result = new byte[value.Length];
            Buffer.BlockCopy(value, 0, result, 0, value.Length);
            return result;
        }

        internal static sbyte[] Signed(byte[] value)
        {
            if (value == null)
                return null;
            var result = new sbyte[value.Length];
            Buffer.BlockCopy(value, 0, result, 0, value.Length);
            return result;
        }
    }
}
