namespace RalviRio.Storage.DirectoryServices {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal sealed class SR {
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return ResourceLookup.Culture;
            }
            set {
                ResourceLookup.Culture = value;
            }
        }
        public static string ADGroupNotFound(string name) {
            return ResourceLookup.GetString("ADGroupNotFound", new object[] {
                        name});
        }
        public static string ADReferralReturnedFromServer {
            get {
                return ResourceLookup.GetString("ADReferralReturnedFromServer");
            }
        }
        public static string ADServerDown {
            get {
                return ResourceLookup.GetString("ADServerDown");
            }
        }
        public static string ADServerDownSsl {
            get {
                return ResourceLookup.GetString("ADServerDownSsl");
            }
        }
        public static string AzureADErrorMessageParsingFailed(string message) {
            return ResourceLookup.GetString("AzureADErrorMessageParsingFailed", new object[] {
                        message});
        }
        public static string AzureADGetGroupsFailed(string serviceName, string message) {
            return ResourceLookup.GetString("AzureADGetGroupsFailed", new object[] {
                        serviceName,
                        message});
        }
        public static string AzureADGetMembersFailed(string serviceName, string message) {
            return ResourceLookup.GetString("AzureADGetMembersFailed", new object[] {
                        serviceName,
                        message});
        }
        public static string AzureADGetUsersFailed(string serviceName, string message) {
            return ResourceLookup.GetString("AzureADGetUsersFailed", new object[] {
                        serviceName,
                        message});
        }
        public static string AzureADLoginFailed {
            get {
                return ResourceLookup.GetString("AzureADLoginFailed");
            }
        }
        public static string AzureADNoToken {
            get {
                return ResourceLookup.GetString("AzureADNoToken");
            }
        }
        public static string AzureADSyncGroupsNotFoundException(string serviceName, string groups) {
            return ResourceLookup.GetString("AzureADSyncGroupsNotFoundException", new object[] {
                        serviceName,
                        groups});
        }
        public static string AzureADUnknownError {
            get {
                return ResourceLookup.GetString("AzureADUnknownError");
            }
        }
        public static string AzureADUserNotFound(string serviceName, string message) {
            return ResourceLookup.GetString("AzureADUserNotFound", new object[] {
                        serviceName,
                        message});
        }
        public static string GoogleAppsErrorMessageParsingFailed(string message) {
            return ResourceLookup.GetString("GoogleAppsErrorMessageParsingFailed", new object[] {
                        message});
        }
        public static string GoogleAppsGetGroupsFailed(string message) {
            return ResourceLookup.GetString("GoogleAppsGetGroupsFailed", new object[] {
                        message});
        }
        public static string GoogleAppsGetMembersFailed(string message) {
            return ResourceLookup.GetString("GoogleAppsGetMembersFailed", new object[] {
                        message});
        }
        public static string GoogleAppsGetUsersFailed(string message) {
            return ResourceLookup.GetString("GoogleAppsGetUsersFailed", new object[] {
                        message});
        }
        public static string GoogleAppsLoginFailed {
            get {
                return ResourceLookup.GetString("GoogleAppsLoginFailed");
            }
        }
        public static string GoogleAppsNoToken {
            get {
                return ResourceLookup.GetString("GoogleAppsNoToken");
            }
        }
        public static string GoogleAppsSyncGroupsNotFoundException(string groups) {
            return ResourceLookup.GetString("GoogleAppsSyncGroupsNotFoundException", new object[] {
                        groups});
        }
        public static string GoogleAppsUnknownError {
            get {
                return ResourceLookup.GetString("GoogleAppsUnknownError");
            }
        }
        public static string IceWarpUnexpectedResponse(string errorCode) {
            return ResourceLookup.GetString("IceWarpUnexpectedResponse", new object[] {
                        errorCode});
        }
        public static string IceWarpVersionTooOld(string version, string minVersion) {
            return ResourceLookup.GetString("IceWarpVersionTooOld", new object[] {
                        version,
                        minVersion});
        }
        public static string LdapCantDetectBaseDN {
            get {
                return ResourceLookup.GetString("LdapCantDetectBaseDN");
            }
        }
        public static string LdapDirOpExNoSuchObjectSuffix {
            get {
                return ResourceLookup.GetString("LdapDirOpExNoSuchObjectSuffix");
            }
        }
        public static string LdapDuplicateGroupName(string attr, string groupName) {
            return ResourceLookup.GetString("LdapDuplicateGroupName", new object[] {
                        attr,
                        groupName});
        }
        public static string LdapDuplicateUserName(string attr, string userName) {
            return ResourceLookup.GetString("LdapDuplicateUserName", new object[] {
                        attr,
                        userName});
        }
        public static string LdapGroupNotFound(string groupName) {
            return ResourceLookup.GetString("LdapGroupNotFound", new object[] {
                        groupName});
        }
        public static string LdapServerCertificateRejected {
            get {
                return ResourceLookup.GetString("LdapServerCertificateRejected");
            }
        }
        public static string LdapSettingsIncomplete {
            get {
                return ResourceLookup.GetString("LdapSettingsIncomplete");
            }
        }
        public static string MDaemonAppDirNotFound(string machineName) {
            return ResourceLookup.GetString("MDaemonAppDirNotFound", new object[] {
                        machineName});
        }
        public static string Office365GroupNotFound(string name) {
            return ResourceLookup.GetString("Office365GroupNotFound", new object[] {
                        name});
        }
        public static string Office365SettingsIncomplete {
            get {
                return ResourceLookup.GetString("Office365SettingsIncomplete");
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class ResourceLookup {
            
            private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.Storage.DirectoryServices.SR", typeof(SR).Assembly);

            private static global::System.Globalization.CultureInfo _culture;
            
            public const string ADGroupNotFound = "ADGroupNotFound";

            public const string ADReferralReturnedFromServer = "ADReferralReturnedFromServer";

            public const string ADServerDown = "ADServerDown";

            public const string ADServerDownSsl = "ADServerDownSsl";

            public const string AzureADErrorMessageParsingFailed = "AzureADErrorMessageParsingFailed";

            public const string AzureADGetGroupsFailed = "AzureADGetGroupsFailed";

            public const string AzureADGetMembersFailed = "AzureADGetMembersFailed";

            public const string AzureADGetUsersFailed = "AzureADGetUsersFailed";

            public const string AzureADLoginFailed = "AzureADLoginFailed";

            public const string AzureADNoToken = "AzureADNoToken";

            public const string AzureADSyncGroupsNotFoundException = "AzureADSyncGroupsNotFoundException";

            public const string AzureADUnknownError = "AzureADUnknownError";

            public const string AzureADUserNotFound = "AzureADUserNotFound";

            public const string GoogleAppsErrorMessageParsingFailed = "GoogleAppsErrorMessageParsingFailed";

            public const string GoogleAppsGetGroupsFailed = "GoogleAppsGetGroupsFailed";

            public const string GoogleAppsGetMembersFailed = "GoogleAppsGetMembersFailed";

            public const string GoogleAppsGetUsersFailed = "GoogleAppsGetUsersFailed";

            public const string GoogleAppsLoginFailed = "GoogleAppsLoginFailed";

            public const string GoogleAppsNoToken = "GoogleAppsNoToken";

            public const string GoogleAppsSyncGroupsNotFoundException = "GoogleAppsSyncGroupsNotFoundException";

            public const string GoogleAppsUnknownError = "GoogleAppsUnknownError";

            public const string IceWarpUnexpectedResponse = "IceWarpUnexpectedResponse";

            public const string IceWarpVersionTooOld = "IceWarpVersionTooOld";

            public const string LdapCantDetectBaseDN = "LdapCantDetectBaseDN";

            public const string LdapDirOpExNoSuchObjectSuffix = "LdapDirOpExNoSuchObjectSuffix";

            public const string LdapDuplicateGroupName = "LdapDuplicateGroupName";

            public const string LdapDuplicateUserName = "LdapDuplicateUserName";

            public const string LdapGroupNotFound = "LdapGroupNotFound";

            public const string LdapServerCertificateRejected = "LdapServerCertificateRejected";

            public const string LdapSettingsIncomplete = "LdapSettingsIncomplete";

            public const string MDaemonAppDirNotFound = "MDaemonAppDirNotFound";

            public const string Office365GroupNotFound = "Office365GroupNotFound";

            public const string Office365SettingsIncomplete = "Office365SettingsIncomplete";

            public ResourceLookup() {
            }

            public static global::System.Globalization.CultureInfo Culture {
                get {
                    return _culture;
                }
                set {
                    _culture = value;
                }
            }

            public static string GetString(string key) {
                return resourceManager.GetString(key, _culture);
            }
            
            public static string GetString(string key, object[] args) {
                return string.Format(resourceManager.GetString(key, _culture), args);
            }
        }
    }
}
