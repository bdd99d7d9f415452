#pragma warning disable 1591

namespace RalviRio.Common.Modules {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal sealed class ResourceStrings {
        
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return ResourceKeys.Culture;
            }
            set {
                ResourceKeys.Culture = value;
            }
        }

        public static string ConnectingPro {
            get {
                return ResourceKeys.GetString("ConnectingPro");
            }
        }

        public static string ConnectingServer {
            get {
                return ResourceKeys.GetString("ConnectingServer");
            }
        }
        
        public static string ExpChangingType {
            get {
                return ResourceKeys.GetString("ExpChangingType");
            }
        }
        
        public static string ExpChangingTypeFinished {
            get {
                return ResourceKeys.GetString("ExpChangingTypeFinished");
            }
        }
        
        public static string ExpConfirmDelete1 {
            get {
                return ResourceKeys.GetString("ExpConfirmDelete1");
            }
        }
        
        public static string ExpDeleting {
            get {
                return ResourceKeys.GetString("ExpDeleting");
            }
        }
        
        public static string ExpExtendedSearchQueryText {
            get {
                return ResourceKeys.GetString("ExpExtendedSearchQueryText");
            }
        }
        
        public static string ExpLicenseExpired {
            get {
                return ResourceKeys.GetString("ExpLicenseExpired");
            }
        }
        
        public static string ExpRalviRioMy {
            get {
                return ResourceKeys.GetString("ExpRalviRioMy");
            }
        }
        
        public static string ExpMoving {
            get {
                return ResourceKeys.GetString("ExpMoving");
            }
        }
        
        public static string ExpSavedSearches {
            get {
                return ResourceKeys.GetString("ExpSavedSearches");
            }
        }
        
        public static string ExpSearchResultsAll {
            get {
                return ResourceKeys.GetString("ExpSearchResultsAll");
            }
        }
        
        public static string ExpSearchResultsSpec(string folder) {
            return ResourceKeys.GetString("ExpSearchResultsSpec", new object[] {
                folder});
        }
        
        public static string InspectorLicenseExpired {
            get {
                return ResourceKeys.GetString("InspectorLicenseExpired");
            }
        }
        
        public static string InspectorMessageArchivedOutsideTrial {
            get {
                return ResourceKeys.GetString("InspectorMessageArchivedOutsideTrial");
            }
        }
        
        public static string InspectorMuaConfigUI {
            get {
                return ResourceKeys.GetString("InspectorMuaConfigUI");
            }
        }
        
        public static string InspectorMuaCurrent(string name) {
            return ResourceKeys.GetString("InspectorMuaCurrent", new object[] {
                name});
        }
        
        public static string InspectorMuaCurrentSelect {
            get {
                return ResourceKeys.GetString("InspectorMuaCurrentSelect");
            }
        }
        
        public static string InspectorMuaOpen(string name) {
            return ResourceKeys.GetString("InspectorMuaOpen", new object[] {
                name});
        }
        
        public static string InspectorMuaRestore(string name) {
            return ResourceKeys.GetString("InspectorMuaRestore", new object[] {
                name});
        }
        
        public static string InspectorOpenIn(string displayName) {
            return ResourceKeys.GetString("InspectorOpenIn", new object[] {
                displayName});
        }
        
        public static string InspectorOutlookRestoreOK {
            get {
                return ResourceKeys.GetString("InspectorOutlookRestoreOK");
            }
        }
        
        public static string InspectorUnableToDisplay {
            get {
                return ResourceKeys.GetString("InspectorUnableToDisplay");
            }
        }
        
        public static string InspectorUnsafeFileType(string filename) {
            return ResourceKeys.GetString("InspectorUnsafeFileType", new object[] {
                filename});
        }
        
        public static string ListBoxPrefixOutgoing {
            get {
                return ResourceKeys.GetString("ListBoxPrefixOutgoing");
            }
        }
        
        public static string ListSortAlphaAsc {
            get {
                return ResourceKeys.GetString("ListSortAlphaAsc");
            }
        }
        
        public static string ListSortAlphaDesc {
            get {
                return ResourceKeys.GetString("ListSortAlphaDesc");
            }
        }
        
        public static string ListSortBy(string criteria) {
            return ResourceKeys.GetString("ListSortBy", new object[] {
                criteria});
        }
        
        public static string ListSortDate {
            get {
                return ResourceKeys.GetString("ListSortDate");
            }
        }
        
        public static string ListSortDateAsc {
            get {
                return ResourceKeys.GetString("ListSortDateAsc");
            }
        }
        
        public static string ListSortDateDesc {
            get {
                return ResourceKeys.GetString("ListSortDateDesc");
            }
        }
        
        public static string ListSortFromTo {
            get {
                return ResourceKeys.GetString("ListSortFromTo");
            }
        }
        
        public static string ListSortSubject {
            get {
                return ResourceKeys.GetString("ListSortSubject");
            }
        }
        
        public static string MessageExplorerNoResults {
            get {
                return ResourceKeys.GetString("MessageExplorerNoResults");
            }
        }
        
        public static string MessageExplorerSearching {
            get {
                return ResourceKeys.GetString("MessageExplorerSearching");
            }
        }
        
        public static string MessageExplorerSummary(int count) {
            return ResourceKeys.GetString("MessageExplorerSummary", new object[] {
                count});
        }
        
        public static string MessageExplorerSummary1 {
            get {
                return ResourceKeys.GetString("MessageExplorerSummary1");
            }
        }
        
        public static string MessageExplorerSummary1Selected {
            get {
                return ResourceKeys.GetString("MessageExplorerSummary1Selected");
            }
        }
        
        public static string MessageExplorerSummarySelected(int count, int selected) {
            return ResourceKeys.GetString("MessageExplorerSummarySelected", new object[] {
                count,
                selected});
        }
        
        public static string MsgFieldArchived {
            get {
                return ResourceKeys.GetString("MsgFieldArchived");
            }
        }
        
        public static string MsgFieldAttachments {
            get {
                return ResourceKeys.GetString("MsgFieldAttachments");
            }
        }
        
        public static string MsgFieldBcc {
            get {
                return ResourceKeys.GetString("MsgFieldBcc");
            }
        }
        
        public static string MsgFieldCc {
            get {
                return ResourceKeys.GetString("MsgFieldCc");
            }
        }
        
        public static string MsgFieldFolder {
            get {
                return ResourceKeys.GetString("MsgFieldFolder");
            }
        }
        
        public static string MsgFieldSent {
            get {
                return ResourceKeys.GetString("MsgFieldSent");
            }
        }
        
        public static string MsgFieldTo {
            get {
                return ResourceKeys.GetString("MsgFieldTo");
            }
        }
        
        public static string OpMoveToFolder {
            get {
                return ResourceKeys.GetString("OpMoveToFolder");
            }
        }
        
        public static string OpRetrieveProgress {
            get {
                return ResourceKeys.GetString("OpRetrieveProgress");
            }
        }
        
        public static string OpSaveAsProgress {
            get {
                return ResourceKeys.GetString("OpSaveAsProgress");
            }
        }
        
        public static string OpSaveAsTitle {
            get {
                return ResourceKeys.GetString("OpSaveAsTitle");
            }
        }
        
        public static string OpSaveAsTypeEml {
            get {
                return ResourceKeys.GetString("OpSaveAsTypeEml");
            }
        }
        
        public static string OpSaveAsTypeMsg {
            get {
                return ResourceKeys.GetString("OpSaveAsTypeMsg");
            }
        }
        
        public static string OpUnableToMoveFromMultipleUserArchives {
            get {
                return ResourceKeys.GetString("OpUnableToMoveFromMultipleUserArchives");
            }
        }
        
        public static string ExpChangingTypeProgress(int num, int count) {
            return ResourceKeys.GetString("ExpChangingTypeProgress", new object[] {
                num,
                count});
        }
        
        public static string ExpConfirmDeleteFolder(string folder, int count) {
            return ResourceKeys.GetString("ExpConfirmDeleteFolder", new object[] {
                folder,
                count});
        }
        
        public static string ExpConfirmDeleteFolderMultiple(int folders, int messages) {
            return ResourceKeys.GetString("ExpConfirmDeleteFolderMultiple", new object[] {
                folders,
                messages});
        }
        
        public static string ExpConfirmDeleteN(int count) {
            return ResourceKeys.GetString("ExpConfirmDeleteN", new object[] {
                count});
        }
        
        public static string ExpDeletingProgress(int num, int count) {
            return ResourceKeys.GetString("ExpDeletingProgress", new object[] {
                num,
                count});
        }
        
        public static string ExpRalviRioOf(string name) {
            return ResourceKeys.GetString("ExpRalviRioOf", new object[] {
                name});
        }
        
        public static string ExpMovingProgress(int num, int count) {
            return ResourceKeys.GetString("ExpMovingProgress", new object[] {
                num,
                count});
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class ResourceKeys {
            
            public const string ConnectingPro = "ConnectingPro";
            
            public const string ConnectingServer = "ConnectingServer";
            
            public const string ExpChangingType = "ExpChangingType";
            
            public const string ExpChangingTypeFinished = "ExpChangingTypeFinished";
            
            public const string ExpChangingTypeProgress = "ExpChangingTypeProgress";
            
            public const string ExpConfirmDelete1 = "ExpConfirmDelete1";
            
            public const string ExpConfirmDeleteFolder = "ExpConfirmDeleteFolder";
            
            public const string ExpConfirmDeleteFolderMultiple = "ExpConfirmDeleteFolderMultiple";
            
            public const string ExpConfirmDeleteN = "ExpConfirmDeleteN";
            
            public const string ExpDeleting = "ExpDeleting";
            
            public const string ExpDeletingProgress = "ExpDeletingProgress";
            
            public const string ExpExtendedSearchQueryText = "ExpExtendedSearchQueryText";
            
            public const string ExpLicenseExpired = "ExpLicenseExpired";
            
            public const string ExpRalviRioMy = "ExpRalviRioMy";
            
            public const string ExpRalviRioOf = "ExpRalviRioOf";
            
            public const string ExpMoving = "ExpMoving";
            
            public const string ExpMovingProgress = "ExpMovingProgress";
            
            public const string ExpSavedSearches = "ExpSavedSearches";
            
            public const string ExpSearchResultsAll = "ExpSearchResultsAll";
            
            public const string ExpSearchResultsSpec = "ExpSearchResultsSpec";
            
            public const string InspectorLicenseExpired = "InspectorLicenseExpired";
            
            public const string InspectorMessageArchivedOutsideTrial = "InspectorMessageArchivedOutsideTrial";
            
            public const string InspectorMuaConfigUI = "InspectorMuaConfigUI";
            
            public const string InspectorMuaCurrent = "InspectorMuaCurrent";
            
            public const string InspectorMuaCurrentSelect = "InspectorMuaCurrentSelect";
            
            public const string InspectorMuaOpen = "InspectorMuaOpen";
            
            public const string InspectorMuaRestore = "InspectorMuaRestore";
            
            public const string InspectorOpenIn = "InspectorOpenIn";
            
            public const string InspectorOutlookRestoreOK = "InspectorOutlookRestoreOK";
            
            public const string InspectorUnableToDisplay = "InspectorUnableToDisplay";
            
            public const string InspectorUnsafeFileType = "InspectorUnsafeFileType";
            
            public const string ListBoxPrefixOutgoing = "ListBoxPrefixOutgoing";
            
            public const string ListSortAlphaAsc = "ListSortAlphaAsc";
            
            public const string ListSortAlphaDesc = "ListSortAlphaDesc";
            
            public const string ListSortBy = "ListSortBy";
            
            public const string ListSortDate = "ListSortDate";
            
            public const string ListSortDateAsc = "ListSortDateAsc";
            
            public const string ListSortDateDesc = "ListSortDateDesc";
            
            public const string ListSortFromTo = "ListSortFromTo";
            
            public const string ListSortSubject = "ListSortSubject";
            
            public const string MessageExplorerNoResults = "MessageExplorerNoResults";
            
            public const string MessageExplorerSearching = "MessageExplorerSearching";
            
            public const string MessageExplorerSummary = "MessageExplorerSummary";
            
            public const string MessageExplorerSummary1 = "MessageExplorerSummary1";
            
            public const string MessageExplorerSummary1Selected = "MessageExplorerSummary1Selected";
            
            public const string MessageExplorerSummarySelected = "MessageExplorerSummarySelected";
            
            public const string MsgFieldArchived = "MsgFieldArchived";
            
            public const string MsgFieldAttachments = "MsgFieldAttachments";
            
            public const string MsgFieldBcc = "MsgFieldBcc";
            
            public const string MsgFieldCc = "MsgFieldCc";
            
            public const string MsgFieldFolder = "MsgFieldFolder";
            
            public const string MsgFieldSent = "MsgFieldSent";
            
            public const string MsgFieldTo = "MsgFieldTo";
            
            public const string OpMoveToFolder = "OpMoveToFolder";
            
            public const string OpRetrieveProgress = "OpRetrieveProgress";
            
            public const string OpSaveAsProgress = "OpSaveAsProgress";
            
            public const string OpSaveAsTitle = "OpSaveAsTitle";
            
            public const string OpSaveAsTypeEml = "OpSaveAsTypeEml";
            
            public const string OpSaveAsTypeMsg = "OpSaveAsTypeMsg";
            
            public const string OpUnableToMoveFromMultipleUserArchives = "OpUnableToMoveFromMultipleUserArchives";

            private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.Common.Modules.SR", typeof(ResourceStrings).Assembly);

            private static global::System.Globalization.CultureInfo _culture = null;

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

#pragma warning restore 1591
