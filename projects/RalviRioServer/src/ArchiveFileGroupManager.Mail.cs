/*
 * Builds and sends notification mail from the SMTP settings stored in the manager's Properties.
 * MessageSendToAdmins reads the recipient list, checks every address up front, then calls
 * MessageSend once per recipient. MessageSend re-reads the settings on each call, validates sender
 * and recipient, and assembles the message with inline resources and attachments. It then logs in
 * either by OAuth to a Microsoft 365 endpoint or by username and password to the configured host,
 * and sends. Any failure inside MessageSend is logged and rethrown as a ServerException that wraps
 * the original.
 */
using System;
using System.Linq;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using Rebex.Mail;
using Rebex.Mime.Headers;
using Rebex.Net;

/// <summary>
/// Notification mail of ArchiveFileGroupManager (test mails, error notifications, status reports, update notices):
/// sent with the server's default SMTP settings (SmtpSettings over the master properties), to one recipient or to
/// each of the settings' recipient addresses, through an SMTP server ("standard") or Microsoft 365.
/// </summary>
internal sealed partial class ArchiveFileGroupManager : IDisposable, IInstanceInfo {

    /// <summary>
    /// OAuth scopes for SMTP sending; the China list is used when the authentication type is
    /// microsoft365china, the other one for microsoft365global.
    /// </summary>
    static readonly string[] Microsoft365SmtpScopes = { "https://outlook.office365.com/.default" };
    static readonly string[] Microsoft365ChinaSmtpScopes = { "https://partner.outlook.cn/.default" };

    /// <summary>
    /// Sends one message to each recipient of the SMTP settings; every address must be valid before any is sent to.
    /// </summary>
    public void MessageSendToAdmins( string subject, string bodyPlain, string bodyHtml, MailAttachment[] attachments = null, MailAttachment[] linkedResources = null ) {
        SmtpSettings settings = new SmtpSettings();
        settings.ReadProperties( Properties );

        // A null recipient list is treated like an empty one, so both end in the
        // incomplete-configuration error.
        string[] recipients = settings.RecipientEmailAddresses?.ToArray() ?? new string[0];
        if ( recipients.Length == 0 )
            throw new ServerException( SR.RalviRio_MsgSendIncomplete, ApiErrorCode.SmtpConfigurationInvalid );

        foreach ( string recipient in recipients ) {
            if ( !EmailValidator.IsEmailAddress( recipient ) )
                throw new ServerException( SR.RalviRio_MsgSendToNotAValidAddress( recipient ), ApiErrorCode.SmtpConfigurationInvalid );
        }

        // Each recipient gets a separate message; if one send throws, earlier recipients have
        // already been mailed and later ones are skipped.
        foreach ( string recipient in recipients ) {
            MessageSend( recipient, subject, bodyPlain, bodyHtml, attachments, linkedResources );
        }
    }

    public void MessageSend( string recipientEmailAddress, string subject, string bodyPlain, string bodyHtml, MailAttachment[] attachments, MailAttachment[] linkedResources ) {
        // The validation throws below are also caught, logged and rewrapped, so their specific
        // ServerException reaches callers only as the inner exception.
        try {
            SmtpSettings settings = new SmtpSettings();
            settings.ReadProperties( Properties );
            // Any other authentication type, including null, takes the host and password path.
            bool microsoft365 = settings.AuthenticationType == "microsoft365global" || settings.AuthenticationType == "microsoft365china";

            // The normalized recipient, not the raw argument, is what the checks below and the To
            // header use.
            recipientEmailAddress = StringNormalizer.Normalize( recipientEmailAddress );

            // Standard mode needs a host name, Microsoft 365 mode needs a stored credential id,
            // and both need a sender address; the port is not checked because a default is derived
            // later.
            if ( ( !microsoft365 && StringNormalizer.Normalize( settings.Hostname ) == null ) || ( microsoft365 && !settings.Microsoft365CredentialId.HasValue ) || StringNormalizer.Normalize( settings.FromEmailAddress ) == null )
                throw new ServerException( SR.RalviRio_MsgSendIncomplete, ApiErrorCode.SmtpConfigurationInvalid );
            if ( recipientEmailAddress == null )
                throw new ServerException( SR.RalviRio_MsgSendMissingToAddress, ApiErrorCode.BadRequest );
            if ( !EmailValidator.IsEmailAddress( settings.FromEmailAddress ) )
                throw new ServerException( SR.RalviRio_MsgSendToNotAValidAddress( settings.FromEmailAddress ), ApiErrorCode.SmtpConfigurationInvalid );
            if ( !EmailValidator.IsEmailAddress( recipientEmailAddress ) )
                throw new ServerException( SR.RalviRio_MsgSendToNotAValidAddress( recipientEmailAddress ), ApiErrorCode.BadRequest );

            MailMessage message = new MailMessage();
            message.From.Add( new MailAddress( settings.FromEmailAddress, settings.FromDisplayName ) );
            message.To.Add( new MailAddress( recipientEmailAddress ) );
            message.Subject = subject;
            // Only non-blank bodies are set, so a message can carry HTML, plain text, both or
            // neither.
            if ( !string.IsNullOrWhiteSpace( bodyHtml ) )
                message.BodyHtml = bodyHtml;
            if ( !string.IsNullOrWhiteSpace( bodyPlain ) )
                message.BodyText = bodyPlain;

            // Linked resources become inline parts whose Content-ID is built from the file name,
            // so an HTML body can reference them by that name; null entries are skipped.
            foreach ( MailAttachment linkedResource in linkedResources ?? new MailAttachment[0] ) {
                if ( linkedResource != null ) {
                    LinkedResource resource = new LinkedResource( linkedResource.ContentStream, linkedResource.MimeType );
                    resource.FileName = linkedResource.FileName;
                    resource.ContentId = new MessageId( linkedResource.FileName );
                    message.Resources.Add( resource );
                }
            }
            // Null attachment entries are skipped, as are null arrays.
            foreach ( MailAttachment attachment in attachments ?? new MailAttachment[0] ) {
                if ( attachment != null )
                    message.Attachments.Add( new Attachment( attachment.ContentStream, attachment.FileName, attachment.MimeType ) );
            }

            ISmtpLoginHandler login;
            string host;
            int port;
            SslMode security;
            if ( microsoft365 ) {
                bool china = settings.AuthenticationType == "microsoft365china";
                Office365Credentials credential = CredentialGet( settings.Microsoft365CredentialId.Value ).SettingAs<Office365Credentials>();
                login = new OAuthSmtpAuthenticator( settings.FromEmailAddress, china ? Microsoft365ChinaSmtpScopes : Microsoft365SmtpScopes, china ? "https://login.partner.microsoftonline.cn" : "https://login.microsoftonline.com", credential );
                host = china ? "smtp.partner.outlook.cn" : "smtp.office365.com";
                port = 587;
                security = SslMode.Explicit;
            } else {
                // Credentials are passed only when authentication is required; otherwise both are
                // null and AuthenticationRequired decides whether a login happens.
                login = new PasswordSmtpAuthenticator( settings.AuthenticationRequired ? settings.Username : null, settings.AuthenticationRequired ? settings.Password : null );
                host = settings.Hostname;
                // An explicit port wins; otherwise the port and the TLS mode both follow from the
                // protocol setting.
                port = settings.Port ?? PasswordHasher.GetDefaultPortFromProtocol( settings.Protocol );
                security = PasswordHasher.GetSslModeFromProtocol( settings.Protocol );
            }

            using ( Smtp smtp = new Smtp() ) {
                // When this setting is on, any server certificate is accepted.
                if ( settings.IgnoreSslPolicyErrors )
                    smtp.Settings.SslServerCertificateVerifier = CertificateVerifier.AcceptAll;
                // Connect, optional login, send and disconnect run in this order on one client;
                // the using block disposes it even when a step throws.
                smtp.Connect( host, port, security );
                if ( login.AuthenticationRequired() )
                    login.Login( smtp );
                smtp.Send( message );
                smtp.Disconnect();
            }
        } catch ( Exception ex ) {
            // Logged before wrapping, so the original stack trace is recorded, while callers get a
            // new exception whose message embeds the formatted details.
            Logger.Exception( ex );
            throw new ServerException( SR.RalviRio_ErrorWhileSendingAlert( ExceptionFormatter.Format( ex ) ), ex );
        }
    }
}
