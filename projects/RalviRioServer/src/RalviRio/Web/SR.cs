/*
 * Exposes each localized string of the web layer as a static member that looks its text up through
 * ResourceStore, which comes from the ResourceStrings<SR> base class. Plain texts are read-only
 * properties, and texts with placeholders are methods that pass their arguments as an object array
 * next to the key. The class holds no values of its own: every property read or method call does a
 * new lookup. Each member passes a key string that is exactly its own name, so renaming a member
 * needs the matching string and the resource entry renamed with it.
 */
namespace RalviRio.Web {
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SR : ResourceStrings<SR> {

        /// <summary>
        /// General request and access failures start here, together with the later Invalid* and
        /// ResourceNotFound keys. Each getter returns whatever ResourceStore gives for the literal
        /// key, so changing the literal without the resource entry changes which text is found.
        /// </summary>
        public static string AccessDenied {
            get {
                return ResourceStore.GetString("AccessDenied");
            }
        }

        public static string AttachmentNotFound {
            get {
                return ResourceStore.GetString("AttachmentNotFound");
            }
        }

        /// <summary>
        /// The key is spelled out in full here; only the member name and its string literal link
        /// the property to the resource, and the compiler does not check that the two agree.
        /// </summary>
        public static string CachedSearchResultNotFound {
            get {
                return ResourceStore.GetString("CachedSearchResultNotFound");
            }
        }

        /// <summary>
        /// Formatted entry: arg0 is wrapped as the only element of the argument array, so this text
        /// takes exactly one value. The argument is passed as object, and the call performs no
        /// conversion of its own.
        /// </summary>
        public static string FolderArchiveOf(object arg0) {
            return ResourceStore.GetString("FolderArchiveOf", new object[] { arg0 });
        }

        /// <summary>
        /// Folder labels for the folder tree begin here. Each one is a separate key rather than a
        /// composed string, so every language can word each label independently.
        /// </summary>
        public static string FolderMyArchive {
            get {
                return ResourceStore.GetString("FolderMyArchive");
            }
        }

        public static string FolderSavedSearches {
            get {
                return ResourceStore.GetString("FolderSavedSearches");
            }
        }

        public static string FolderTreeRefreshView {
            get {
                return ResourceStore.GetString("FolderTreeRefreshView");
            }
        }

        /// <summary>
        /// Fixed text with no arguments, unlike the formatted members, which are methods; a
        /// placeholder added to this resource would get no value, because the getter passes only
        /// the key.
        /// </summary>
        public static string GenericRestError {
            get {
                return ResourceStore.GetString("GenericRestError");
            }
        }

        /// <summary>
        /// IncompleteRequest, InvalidCommand, InvalidRequest and InvalidUserAgent are separate
        /// keys, so each rejection reason can carry its own wording.
        /// </summary>
        public static string IncompleteRequest {
            get {
                return ResourceStore.GetString("IncompleteRequest");
            }
        }

        public static string InvalidCommand {
            get {
                return ResourceStore.GetString("InvalidCommand");
            }
        }

        public static string InvalidCssWarningMessage {
            get {
                return ResourceStore.GetString("InvalidCssWarningMessage");
            }
        }

        public static string InvalidRequest {
            get {
                return ResourceStore.GetString("InvalidRequest");
            }
        }

        public static string InvalidUserAgent {
            get {
                return ResourceStore.GetString("InvalidUserAgent");
            }
        }

        /// <summary>
        /// Takes one argument in the same way as FolderArchiveOf. The resource text and this
        /// single-element array must agree on the number of placeholders.
        /// </summary>
        public static string InvalidValueFor(object arg0) {
            return ResourceStore.GetString("InvalidValueFor", new object[] { arg0 });
        }

        /// <summary>
        /// List sort labels. Ascending and descending are separate keys for alphabetic and date
        /// order, next to the general ListSortDate, ListSortFromTo and ListSortSubject keys, so
        /// direction is part of the translated text and is not added by code.
        /// </summary>
        public static string ListSortAlphaAsc {
            get {
                return ResourceStore.GetString("ListSortAlphaAsc");
            }
        }

        public static string ListSortAlphaDesc {
            get {
                return ResourceStore.GetString("ListSortAlphaDesc");
            }
        }

        public static string ListSortBy {
            get {
                return ResourceStore.GetString("ListSortBy");
            }
        }

        public static string ListSortDate {
            get {
                return ResourceStore.GetString("ListSortDate");
            }
        }

        public static string ListSortDateAsc {
            get {
                return ResourceStore.GetString("ListSortDateAsc");
            }
        }

        public static string ListSortDateDesc {
            get {
                return ResourceStore.GetString("ListSortDateDesc");
            }
        }

        public static string ListSortFromTo {
            get {
                return ResourceStore.GetString("ListSortFromTo");
            }
        }

        public static string ListSortSubject {
            get {
                return ResourceStore.GetString("ListSortSubject");
            }
        }

        /// <summary>
        /// Message-view notices start here; as with the other keys, the resource text is returned
        /// unchanged and this class adds no formatting.
        /// </summary>
        public static string MsgAdminPreviewBlocked {
            get {
                return ResourceStore.GetString("MsgAdminPreviewBlocked");
            }
        }

        public static string MsgArchivedOutsideTrial {
            get {
                return ResourceStore.GetString("MsgArchivedOutsideTrial");
            }
        }

        /// <summary>
        /// Labels for the message view toolbar (EML and MSG download, internet headers, print,
        /// send) are fetched one key at a time, with no shared prefix logic.
        /// </summary>
        public static string MsgButtonDownloadEML {
            get {
                return ResourceStore.GetString("MsgButtonDownloadEML");
            }
        }

        public static string MsgButtonDownloadMSG {
            get {
                return ResourceStore.GetString("MsgButtonDownloadMSG");
            }
        }

        public static string MsgButtonInternetHeaders {
            get {
                return ResourceStore.GetString("MsgButtonInternetHeaders");
            }
        }

        public static string MsgButtonPrint {
            get {
                return ResourceStore.GetString("MsgButtonPrint");
            }
        }

        public static string MsgButtonSend {
            get {
                return ResourceStore.GetString("MsgButtonSend");
            }
        }

        public static string MsgErrors {
            get {
                return ResourceStore.GetString("MsgErrors");
            }
        }

        /// <summary>
        /// Field captions for the message header area (archived, attachments, Bcc, Cc, folder,
        /// sent, to). They are read on each access like every other member here, so a culture
        /// change in ResourceStore shows up on the next read.
        /// </summary>
        public static string MsgFieldArchived {
            get {
                return ResourceStore.GetString("MsgFieldArchived");
            }
        }

        public static string MsgFieldAttachments {
            get {
                return ResourceStore.GetString("MsgFieldAttachments");
            }
        }

        public static string MsgFieldBcc {
            get {
                return ResourceStore.GetString("MsgFieldBcc");
            }
        }

        public static string MsgFieldCc {
            get {
                return ResourceStore.GetString("MsgFieldCc");
            }
        }

        public static string MsgFieldFolder {
            get {
                return ResourceStore.GetString("MsgFieldFolder");
            }
        }

        public static string MsgFieldSent {
            get {
                return ResourceStore.GetString("MsgFieldSent");
            }
        }

        public static string MsgFieldTo {
            get {
                return ResourceStore.GetString("MsgFieldTo");
            }
        }

        public static string MsgImagesBlocked {
            get {
                return ResourceStore.GetString("MsgImagesBlocked");
            }
        }

        public static string MsgInternetHeadersClose {
            get {
                return ResourceStore.GetString("MsgInternetHeadersClose");
            }
        }

        /// <summary>
        /// The internet-headers dialog gets its title and its close text from two separate keys.
        /// </summary>
        public static string MsgInternetHeadersTitle {
            get {
                return ResourceStore.GetString("MsgInternetHeadersTitle");
            }
        }

        /// <summary>
        /// Send-dialog strings. Most are plain properties; only the body text below takes
        /// arguments.
        /// </summary>
        public static string MsgSendBusy {
            get {
                return ResourceStore.GetString("MsgSendBusy");
            }
        }

        public static string MsgSendCancel {
            get {
                return ResourceStore.GetString("MsgSendCancel");
            }
        }

        /// <summary>
        /// The only member with two arguments: arg0 and arg1 go into the array in that order, so
        /// their positions must match the placeholder order in the resource text.
        /// </summary>
        public static string MsgSendMsgBodyText(object arg0, object arg1) {
            return ResourceStore.GetString("MsgSendMsgBodyText", new object[] { arg0, arg1 });
        }

        public static string MsgSendMsgSubjPrefix {
            get {
                return ResourceStore.GetString("MsgSendMsgSubjPrefix");
            }
        }

        public static string MsgSendOK {
            get {
                return ResourceStore.GetString("MsgSendOK");
            }
        }

        public static string MsgSendRecipient {
            get {
                return ResourceStore.GetString("MsgSendRecipient");
            }
        }

        public static string MsgSendSuccessful {
            get {
                return ResourceStore.GetString("MsgSendSuccessful");
            }
        }

        public static string MsgSendTitle {
            get {
                return ResourceStore.GetString("MsgSendTitle");
            }
        }

        public static string OlkAddinConnectedToZaldeLio {
            get {
                return ResourceStore.GetString("OlkAddinConnectedToZaldeLio");
            }
        }

        /// <summary>
        /// Gets one argument in the same way as the other single-argument members; the value passed
        /// in is placed into the resource text by ResourceStore and is not checked here.
        /// </summary>
        public static string OpenIDConnectDiscoveryError(object arg0) {
            return ResourceStore.GetString("OpenIDConnectDiscoveryError", new object[] { arg0 });
        }

        /// <summary>
        /// Fixed session-expiry text with no arguments.
        /// </summary>
        public static string OutlookAddinSessionExpired {
            get {
                return ResourceStore.GetString("OutlookAddinSessionExpired");
            }
        }

        /// <summary>
        /// A generic busy text that is kept apart from MsgSendBusy under its own key.
        /// </summary>
        public static string PleaseWait {
            get {
                return ResourceStore.GetString("PleaseWait");
            }
        }

        public static string ResourceNotFound {
            get {
                return ResourceStore.GetString("ResourceNotFound");
            }
        }

        /// <summary>
        /// Labels for date interval units: day, month, week, year.
        /// </summary>
        public static string SearchDateIntervalDay {
            get {
                return ResourceStore.GetString("SearchDateIntervalDay");
            }
        }

        public static string SearchDateIntervalMonth {
            get {
                return ResourceStore.GetString("SearchDateIntervalMonth");
            }
        }

        public static string SearchDateIntervalWeek {
            get {
                return ResourceStore.GetString("SearchDateIntervalWeek");
            }
        }

        public static string SearchDateIntervalYear {
            get {
                return ResourceStore.GetString("SearchDateIntervalYear");
            }
        }

        /// <summary>
        /// The SearchDr keys form one group of fixed choice labels, one key per option, including
        /// relative ranges, explicit-date variants and a NotSpecified entry for no choice.
        /// </summary>
        public static string SearchDrCustom {
            get {
                return ResourceStore.GetString("SearchDrCustom");
            }
        }

        public static string SearchDrLastMonth {
            get {
                return ResourceStore.GetString("SearchDrLastMonth");
            }
        }

        public static string SearchDrLastWeek {
            get {
                return ResourceStore.GetString("SearchDrLastWeek");
            }
        }

        public static string SearchDrLastYear {
            get {
                return ResourceStore.GetString("SearchDrLastYear");
            }
        }

        public static string SearchDrNotOlderThanDate {
            get {
                return ResourceStore.GetString("SearchDrNotOlderThanDate");
            }
        }

        public static string SearchDrNotOlderThanRange {
            get {
                return ResourceStore.GetString("SearchDrNotOlderThanRange");
            }
        }

        public static string SearchDrNotSpecified {
            get {
                return ResourceStore.GetString("SearchDrNotSpecified");
            }
        }

        public static string SearchDrOlderThanDate {
            get {
                return ResourceStore.GetString("SearchDrOlderThanDate");
            }
        }

        public static string SearchDrOlderThanRange {
            get {
                return ResourceStore.GetString("SearchDrOlderThanRange");
            }
        }

        public static string SearchDrThisMonth {
            get {
                return ResourceStore.GetString("SearchDrThisMonth");
            }
        }

        public static string SearchDrThisWeek {
            get {
                return ResourceStore.GetString("SearchDrThisWeek");
            }
        }

        public static string SearchDrThisYear {
            get {
                return ResourceStore.GetString("SearchDrThisYear");
            }
        }

        public static string SearchDrToday {
            get {
                return ResourceStore.GetString("SearchDrToday");
            }
        }

        public static string SearchDrYesterday {
            get {
                return ResourceStore.GetString("SearchDrYesterday");
            }
        }

        /// <summary>
        /// Plain label read as-is; the text has no argument slot, so any count is shown outside it.
        /// </summary>
        public static string SearchMessageCountLabel {
            get {
                return ResourceStore.GetString("SearchMessageCountLabel");
            }
        }

        /// <summary>
        /// The SearchPr group has three levels plus a NotSpecified entry, each under its own key.
        /// </summary>
        public static string SearchPrHigh {
            get {
                return ResourceStore.GetString("SearchPrHigh");
            }
        }

        public static string SearchPrLow {
            get {
                return ResourceStore.GetString("SearchPrLow");
            }
        }

        public static string SearchPrMedium {
            get {
                return ResourceStore.GetString("SearchPrMedium");
            }
        }

        public static string SearchPrNotSpecified {
            get {
                return ResourceStore.GetString("SearchPrNotSpecified");
            }
        }

        /// <summary>
        /// Two different empty-state texts: one for an empty folder and one for a search with no
        /// hits.
        /// </summary>
        public static string SearchResultFolderEmpty {
            get {
                return ResourceStore.GetString("SearchResultFolderEmpty");
            }
        }

        public static string SearchResultNoResults {
            get {
                return ResourceStore.GetString("SearchResultNoResults");
            }
        }

        /// <summary>
        /// The SearchSo group follows the same pattern as the other search choice lists: Between,
        /// Maximal and Minimal options plus NotSpecified.
        /// </summary>
        public static string SearchSoBetween {
            get {
                return ResourceStore.GetString("SearchSoBetween");
            }
        }

        public static string SearchSoMaximal {
            get {
                return ResourceStore.GetString("SearchSoMaximal");
            }
        }

        public static string SearchSoMinimal {
            get {
                return ResourceStore.GetString("SearchSoMinimal");
            }
        }

        public static string SearchSoNotSpecified {
            get {
                return ResourceStore.GetString("SearchSoNotSpecified");
            }
        }

        /// <summary>
        /// General fallback text for a message that cannot be shown, separate from the more
        /// specific MsgAdminPreviewBlocked and MsgImagesBlocked notices.
        /// </summary>
        public static string UnableToDisplayMessage {
            get {
                return ResourceStore.GetString("UnableToDisplayMessage");
            }
        }

        /// <summary>
        /// Login page labels and failure texts. LoginFailed, LoginFailedInitCred and
        /// LoginIncomplete are separate keys, so each outcome can be worded apart.
        /// </summary>
        public static string LoginAbout {
            get {
                return ResourceStore.GetString("LoginAbout");
            }
        }

        public static string LoginFailed {
            get {
                return ResourceStore.GetString("LoginFailed");
            }
        }

        public static string LoginFailedInitCred {
            get {
                return ResourceStore.GetString("LoginFailedInitCred");
            }
        }

        public static string LoginIncomplete {
            get {
                return ResourceStore.GetString("LoginIncomplete");
            }
        }

        public static string LoginLogin {
            get {
                return ResourceStore.GetString("LoginLogin");
            }
        }

        public static string LoginPassword {
            get {
                return ResourceStore.GetString("LoginPassword");
            }
        }

        public static string LoginUserName {
            get {
                return ResourceStore.GetString("LoginUserName");
            }
        }

        public static string LoginWindowsAuthentication {
            get {
                return ResourceStore.GetString("LoginWindowsAuthentication");
            }
        }

        /// <summary>
        /// Settings page labels for language, region and time zone choices.
        /// </summary>
        public static string SettingsUiAutoDetect {
            get {
                return ResourceStore.GetString("SettingsUiAutoDetect");
            }
        }

        public static string SettingsUiDateAndTime {
            get {
                return ResourceStore.GetString("SettingsUiDateAndTime");
            }
        }

        public static string SettingsUiDateTimeOrNumberFormat {
            get {
                return ResourceStore.GetString("SettingsUiDateTimeOrNumberFormat");
            }
        }

        public static string SettingsUiDisplayLanguage {
            get {
                return ResourceStore.GetString("SettingsUiDisplayLanguage");
            }
        }

        /// <summary>
        /// Heading text for the settings page that takes one argument, passed the same way as the
        /// other single-argument members.
        /// </summary>
        public static string SettingsUiH1(object arg0) {
            return ResourceStore.GetString("SettingsUiH1", new object[] { arg0 });
        }

        public static string SettingsUiRegionAndLanguage {
            get {
                return ResourceStore.GetString("SettingsUiRegionAndLanguage");
            }
        }

        public static string SettingsUiServerLocalTimeZone {
            get {
                return ResourceStore.GetString("SettingsUiServerLocalTimeZone");
            }
        }

        public static string SettingsUiSettingsChanged {
            get {
                return ResourceStore.GetString("SettingsUiSettingsChanged");
            }
        }

        public static string SettingsUiTimeZone {
            get {
                return ResourceStore.GetString("SettingsUiTimeZone");
            }
        }

        /// <summary>
        /// Hint texts offering a choice between two web client variants: a header, a note and one
        /// label for each button.
        /// </summary>
        public static string WebClientHintBtnLegacy {
            get {
                return ResourceStore.GetString("WebClientHintBtnLegacy");
            }
        }

        public static string WebClientHintBtnModern {
            get {
                return ResourceStore.GetString("WebClientHintBtnModern");
            }
        }

        public static string WebClientHintHeader {
            get {
                return ResourceStore.GetString("WebClientHintHeader");
            }
        }

        public static string WebClientHintNote {
            get {
                return ResourceStore.GetString("WebClientHintNote");
            }
        }
    }
}
