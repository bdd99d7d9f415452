// Other names the first commit gives the common helpers (one class each; these names point at it).
global using TextNormalizer = global::StringNormalizer;
global using StreamCopier = global::StreamHelper;
// the mail model (MailMessageOnMimeEntity over the parsed entities, EmailValidator) under its other names
global using MailMessage2 = RalviRio.Common.Mail.IMailMessage;
global using MailAttachment3 = RalviRio.Common.Mail.IMailAttachment;
global using AttachmentReference = RalviRio.Common.Mail.MailAttachmentRef;
global using MessageReferenceImpl = RalviRio.Common.Mail.MailMessageOnMimeEntity;
global using CoreStream = global::BinaryContent;
global using MailBody = global::BinaryContent;
global using MailBodyFormat = global::BodyFormat;
global using MailMessageFormat = global::BodyFormat;
// HtmlSanitizer's names for the HTML parser's types (HtmlAgilityPack)
global using ParsedHtmlDocument = HtmlAgilityPack.HtmlDocument;
global using DomNodeList = HtmlAgilityPack.HtmlNodeCollection;
global using DomNode = HtmlAgilityPack.HtmlNode;
global using NodeAttribute = HtmlAgilityPack.HtmlAttribute;
global using TextContentNode = HtmlAgilityPack.HtmlTextNode;
