/*
 * Holds one URL reservation: the raw prefix, its security descriptor parsed from SDDL, and a host
 * and Uri derived from the prefix. Prefixes starting with either of two looked-up pairs get a
 * fixed host, and their Uri is parsed from an altered copy of the prefix. Any other prefix is
 * parsed directly, and its host is taken from the Uri. Apply and Remove hand the reservation to
 * UrlAclStore, the first passing the whole object and the second only the prefix.
 */
namespace Security.UrlAcl
{
    using System;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Collections.Generic;
    using StringResources;

    public class UrlAcl2
    {
        private string host;
        private RawSecurityDescriptor securityDescriptor;
        private System.Uri uri;
        private string prefix;

        /// <summary>
        /// The SDDL is parsed first, so invalid SDDL makes the RawSecurityDescriptor constructor
        /// throw ArgumentException before host and uri are set.
        /// </summary>
        public UrlAcl2(string uriPrefix, string securityDescriptor)
        {
            this.prefix = uriPrefix;
            this.securityDescriptor = new RawSecurityDescriptor(securityDescriptor);

            // For these two pairs the host is fixed rather than read from the Uri. Replace
            // substitutes every occurrence of the looked-up substring, not just the first.
            if (uriPrefix.StartsWith(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1641619139))) || uriPrefix.StartsWith(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 490197493))))
            {
                host = string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1930153563));
                uri = new Uri(uriPrefix.Replace(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1351890298)), string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1160393794))));
            }
            else if (uriPrefix.StartsWith(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1370356418))) || uriPrefix.StartsWith(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 297272316))))
            {
                host = string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1764534311));
                uri = new Uri(uriPrefix.Replace(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 59666916)), string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1686446552))));
            }
            else
            {
                // The Uri constructor throws UriFormatException if the prefix is not an absolute
                // URI.
                uri = new Uri(uriPrefix);
                this.host = uri.Host;
            }
        }

        /// <summary>
        /// Builds a new list on every read by translating each DACL entry's SID to an account. A
        /// non-CommonAce entry fails the cast, and an unmappable SID makes Translate throw
        /// IdentityNotMappedException.
        /// </summary>
        public List<NTAccount> Users
        {
            get
            {
                List<NTAccount> ret = new List<NTAccount>();

                foreach (CommonAce ace in SecurityDescriptor.DiscretionaryAcl)
                {
                    ret.Add((NTAccount)ace.SecurityIdentifier.Translate(typeof(NTAccount)));
                }
                return ret;
            }
        }


        /// <summary>
        /// The setters store values as given. Changing Prefix does not re-derive Host or Uri, and
        /// changing Uri does not update Host.
        /// </summary>
        public string Host { get { return host; } set { host = value; } }
        public RawSecurityDescriptor SecurityDescriptor { get { return securityDescriptor; } set { securityDescriptor = value; } }
        public Uri Uri { get { return uri; } set { uri = value; } }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        public void Apply()
        {
            UrlAclStore.Register(this);
        }

        /// <summary>
        /// Unregistration uses only the current Prefix value, so the store entry is found by prefix
        /// text alone.
        /// </summary>
        public void Remove()
        {
            UrlAclStore.Unregister(Prefix);
        }

        public override string ToString()
        {
            return prefix;
        }
    }
}
