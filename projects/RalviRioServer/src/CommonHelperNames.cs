// Other names the server's files give the common helpers (one class each in the common library).
global using StringHelper = global::StringNormalizer;
global using ExceptionHelper = global::ExceptionFormatter;
global using FolderFilter = global::FolderPath;
global using HashHelper = global::PasswordHasher;
global using StreamUtil = global::StreamHelper;
global using JsonSerializer2 = global::JsonHelper;
global using HelpUrlBuilder = global::HomePageLinkBuilder;
global using UrlBuilder = global::HomePageLinkBuilder;
global using StreamCopier = global::StreamHelper;
global using AppEnvironment = global::PortableMode;
global using ServerSideExecutionFactory = global::ProfileExecutionSettings;
// the common mail model under the server's names
global using MailMessage2 = RalviRio.Common.Mail.IMailMessage;
global using MailAttachment3 = RalviRio.Common.Mail.IMailAttachment;
global using AttachmentReference = RalviRio.Common.Mail.MailAttachmentRef;
global using MessageReferenceImpl = RalviRio.Common.Mail.MailMessageOnMimeEntity;
global using UIHelpers = global::DisposeHelper;
global using CountingStream = CommonIO.CountingStream;
// The server calls the retention policy date choice (Common's ReferenceDateTranslator) DateSelector.
global using DateSelector = global::ReferenceDateTranslator;
// The server calls a Google service account's access token (Common's GoogleOAuthClient) ServiceAccountToken.
global using ServiceAccountToken = global::GoogleOAuthClient;
// what a profile's overview shows: the client's ArchiveSettings (in the common library), which the server's profiles call ProfileSummary
global using ProfileSummary = global::ArchiveSettings;
