/*
 * Picks an authentication handler for a request from its path segments, and separately turns a
 * list of scheme names into an AuthenticationSchemes flag value. CreateHandler checks, in this
 * order: whether the service is enabled, whether any segments exist, and whether the first segment
 * is null. Only after those checks does it look the first segment up in a static name-to-index
 * table. The table is built on the first such lookup and shared by every instance. The index then
 * selects a handler in a switch, and each handler is constructed with the same BackupSource this
 * selector holds. ParseSchemes reads only the first entry of its argument and does not touch the
 * table.
 */
namespace Security.Authentication
{
    using System.Collections.Generic;
    using System.Net;
    using App.Http;
    using SettingsHandlers;
    using StringResources;

    public class AuthenticationSelector : AuthenticationProviderBase
    {
        /// <summary>
        /// Maps segment text to the case number used in CreateHandler's switch. It stays null until
        /// a CreateHandler call gets past the early returns, and is then reused by all instances.
        /// </summary>
        private static Dictionary<string, int> schemeIndexes;

        /// <summary>
        /// Passed unchanged to every handler this class creates. Its IsEnabled flag is checked
        /// before any segment is examined.
        /// </summary>
        private BackupSource service;

        public AuthenticationSelector(BackupSource service)
        {
            this.service = service;
        }

        /// <summary>
        /// Only schemes[0] is read and later entries are ignored. The array must not be null,
        /// because Length is read first. Example: an empty array, or a first entry matching neither
        /// looked-up string, returns Negotiate|Basic|Anonymous.
        /// </summary>
        public AuthenticationSchemes ParseSchemes(string[] schemes)
        {
            if (schemes.Length > 0)
            {
                // String == compares ordinally and case-sensitively, so a name differing only in
                // case falls through to the combined default.
                if (schemes[0] == string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 81396226)))
                {
                    return AuthenticationSchemes.Basic;
                }
                else if (schemes[0] == string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 531033787)))
                {
                    return AuthenticationSchemes.Negotiate;
                }
            }
            // This fallback allows all three schemes rather than rejecting the request.
            return AuthenticationSchemes.Negotiate | AuthenticationSchemes.Basic | AuthenticationSchemes.Anonymous;
        }

        public AuthHandler CreateHandler(string[] segments)
        {
            // A disabled service wins over everything else: DisabledHandler is returned even when
            // segments would have matched a scheme.
            if (!service.IsEnabled)
            {
                return new DisabledHandler(service);
            }

            // An empty array gets DefaultHandler, while an array whose first element is null gets
            // null below. The two cases are deliberately distinct.
            if(segments.Length == 0)
            {
                return new DefaultHandler(service);
            }

            string segment = segments[0];
            // This check has to come before TryGetValue, because Dictionary throws
            // ArgumentNullException for a null key.
            if (segment == null)
            {
                return null;
            }

            // The table is built once and then reused. The capacity of 22 equals the number of
            // entries added.
            if (schemeIndexes == null)
            {
                Dictionary<string, int> indexes = new Dictionary<string, int>(22);
                // Each value must equal a case label in the switch below, so adding a key needs a
                // matching case. A duplicate key makes Add throw ArgumentException while the table
                // is being built.
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 841467262)), 0);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 231827380)), 1);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1768913388)), 2);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 113822888)), 3);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 804235254)), 4);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1234328353)), 5);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1603809790)), 6);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 748420917)), 7);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1100037884)), 8);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 316122239)), 9);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1744300865)), 10);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1772681333)), 11);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1429177088)), 12);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1890572560)), 13);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 327132541)), 14);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1588401817)), 15);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 739712288)), 16);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1100646419)), 17);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 662662475)), 18);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 1749790707)), 19);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 133638487)), 20);
                indexes.Add(string.Intern(StringLookup.Decode((string) null/*"actmodel://example.invalid/xb2b0c65782d5e062"*/, 994683086)), 21);
                schemeIndexes = indexes;
            }

            int index;
            // An unrecognised segment returns null. Callers must treat null as "no handler", the
            // same as for a null segment.
            if (!schemeIndexes.TryGetValue(segment, out index))
            {
                return null;
            }

            // Cases 18 and 20 create VersionHandler and RegionSettingsHandler, and the rest create
            // numbered scheme handlers. The default branch is reached only if the table holds an
            // index outside 0–21.
            switch(index)
            {
                case 0:
                    return new SchemeHandler00(service);
                case 1:
                    return new SchemeHandler01(service);
                case 2:
                    return new SchemeHandler02(service);
                case 3:
                    return new SchemeHandler03(service);
                case 4:
                    return new SchemeHandler04(service);
                case 5:
                    return new SchemeHandler05(service);
                case 6:
                    return new SchemeHandler06(service);
                case 7:
                    return new SchemeHandler07(service);
                case 8:
                    return new SchemeHandler08(service);
                case 9:
                    return new SchemeHandler09(service);
                case 10:
                    return new SchemeHandler10(service);
                case 11:
                    return new SchemeHandler11(service);
                case 12:
                    return new SchemeHandler12(service);
                case 13:
                    return new SchemeHandler13(service);
                case 14:
                    return new SchemeHandler14(service);
                case 15:
                    return new SchemeHandler15(service);
                case 16:
                    return new SchemeHandler16(service);
                case 17:
                    return new SchemeHandler17(service);
                case 18:
                    return new VersionHandler(service);
                case 19:
                    return new SchemeHandler19(service);
                case 20:
                    return new RegionSettingsHandler(service);
                case 21:
                    return new SchemeHandler21(service);
                default :
                    return null;
            }
        }


    }
}
