// Other names the client's files give the common helpers (one class each in the common library).
global using TextNormalizer = global::StringNormalizer;
global using StringHelper = global::StringNormalizer;
global using ExceptionHelper = global::ExceptionFormatter;
global using DateSerializer = global::DateTimeSerializer;
global using FolderPathHelper = global::FolderPath;
global using MessageIdNormalizer = global::PasswordHasher;
global using BinaryReaderHelper = global::BinaryStringReader;
global using BinaryWriterHelper = global::BinaryStringWriter;
global using JsonSerializer2 = global::JsonHelper;
global using HomePageLinks = global::HomePageLinkBuilder;
global using TlsDefaults = global::TlsSettings;
global using StreamCopier = global::StreamHelper;
global using AppEnvironment = global::PortableMode;
global using ServerSideExecutionFactory = global::ProfileExecutionSettings;
global using FolderDisplayHelper = global::FolderNameFormatter;
global using MessageSearchResult = global::SearchResult2;
// the common mail model under the client's names
global using MailMessage2 = RalviRio.Common.Mail.IMailMessage;
global using MessageAttachment = RalviRio.Common.Mail.IMailAttachment;
global using MimeMessageAdapter = RalviRio.Common.Mail.MailMessageOnMimeEntity;
global using HtmlDocument = global::BinaryContent;
global using AttachmentLocator = global::AttachmentHelper;
// The profile editors that name their help topic implement it as IProfileEditor.
global using IProfileEditor = global::IHelpTopicProvider;
// The client calls the Microsoft 365 app credential's settings (Common's Office365Credentials) AppCredential.
global using AppCredential = global::Office365Credentials;
// The client calls the search text parser (Common's SearchHighlighter) QueryValidator.
global using QueryValidator = RalviRio.Common.Search.SearchHighlighter;
// The import workers call the profile host's global property store (GlobalPropertyStore) ProfileGlobalProperties.
global using ProfileGlobalProperties = global::GlobalPropertyStore;
// The client calls the list of strings with AddIfNotInList (Common's ArgumentList) AddressList.
global using AddressList = global::ArgumentList;
// The client calls Common's Encodings (shared archive constants) ArchiveNames.
global using ArchiveNames = global::Encodings;
// The client calls a worker's stored report (Common's WorkerResultReport) WorkerReport.
global using WorkerReport = global::WorkerResultReport;
// The client calls the dashboard's update notice (Common's UpdateAvailability; same values) YesNoContract.
global using YesNoContract = global::UpdateAvailability;
// The client calls a drive of the server on the dashboard (Common's DashboardDriveInfo) ServerDrive.
global using ServerDrive = global::DashboardDriveInfo;
// The client calls the retention policy date choice (Common's ReferenceDateType; same names) RetentionDateType.
global using RetentionDateType = global::ReferenceDateType;
// The client names the folder statistics of the archive without their namespace; an item is a FolderStatistic.
global using FolderStatistics = RalviRio.Common.Types.FolderStatistics;
global using FolderStatistic = RalviRio.Common.Types.FolderStatItem;
// The client calls what keeps the retention policies from running (Common's RetentionPolicyErrors) RetentionPolicyError too.
global using RetentionPolicyError = global::RetentionPolicyErrors;
// The client calls a credential's settings (Common's CredentialSetting, what CredentialChangeSettings takes) CredentialSettings.
global using CredentialSettings = global::CredentialSetting;
// The client calls a set of named values (Common's PropertyBag) PropertySet, as the server's Types.cs does.
global using PropertySet = global::PropertyBag;
// The client calls the program's build environment (MSEnv.Environment_) ProductEnvironment.
global using ProductEnvironment = RalviRio.Core.MSEnv.Environment_;
// The client calls the result of archiving a message (Common's ArchivedMessageResult, what MessageArchive returns) ArchiveResult.
global using ArchiveResult = RalviRio.Common.Types.ArchivedMessageResult;
// the connectors' mailbox cache (Common's IMailboxCache, the server's name) as the client names it
global using MailboxCache = global::IMailboxCache;
// running code under another culture: Common's CultureScope, which the client's PageAuditLog calls LocaleScope
global using LocaleScope = global::CultureScope;
