/*
 * Turns a MIME message into a System.Net.Mail.MailMessage when an instance is created, then hands
 * it to SmtpClient when Send is called. Delivery goes either over the network, using the SMTP
 * configuration's server and security settings, or into a pickup directory. Conversion works on a
 * reloaded copy of the message: the address headers, subject and priority become typed properties,
 * the other headers are copied raw, and the whole body becomes one alternate view. Failures in
 * either step are logged through the configuration's log writer, and SmtpClient errors are
 * rethrown as Rebex SmtpException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Rebex.Mime;
using Rebex.Security.Certificates;
using MailAddress = Rebex.Mime.Headers.MailAddress;
using MailAddressCollection = Rebex.Mime.Headers.MailAddressCollection;
using SystemMailAddress = System.Net.Mail.MailAddress;
using SystemMailMessage = System.Net.Mail.MailMessage;
using SmtpException = Rebex.Net.SmtpException;
using SmtpExceptionStatus = Rebex.Net.SmtpExceptionStatus;

namespace Rebex.Mail
{
    /// <summary>Sends a MIME message through System.Net.Mail.SmtpClient.</summary>
    internal class SystemSmtp
    {
        /// <summary>
        /// Headers in this set, compared case-insensitively, are left out of the raw header copy,
        /// so values carried by typed properties or by the alternate view are not added a second
        /// time.
        /// </summary>
        private static readonly HashSet<string> ConvertedHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "from", "to", "cc", "bcc", "content-type", "content-transfer-encoding", "date",
            "mime-version", "importance", "reply-to", "sender", "subject", "x-priority", "priority"
        };

        private Rebex.Net.SmtpConfiguration _configuration;
        private SystemMailMessage _systemMailMessage;

        private ILogWriter LogWriter
        {
            get { return _configuration.LogWriter; }
        }

        internal SystemSmtp(Rebex.Net.SmtpConfiguration configuration, MimeMessage message)
        {
            _configuration = configuration;
            // Conversion runs in the constructor, so a message that cannot be converted fails at
            // construction, before Send can be called.
            _systemMailMessage = Convert(message);
        }

        private SystemMailMessage Convert(MimeMessage message)
        {
            try
            {
                return ConvertToSystemMailMessageInner(message);
            }
            catch (Exception ex)
            {
                // The error is logged first and then rethrown unchanged.
                ProcessException(ex);
                throw;
            }
        }

        private SystemMailMessage ConvertToSystemMailMessageInner(MimeMessage message)
        {
            Log(LogLevel.Info, "Info", "Converting to System.Net.Mail.MailMessage.");

            // Writing the message out and loading it into a new MimeMessage means
            // FixTransferEncoding works on a separate object, not on the caller's message.
            Stream source = message.ToStream();
            MimeMessage copy = new MimeMessage();
            copy.Options = MimeOptions.DoNotParseMimeTree;
            copy.Load(source);
            Rebex.Net.Smtp.FixTransferEncoding(copy);

            SystemMailMessage result = new SystemMailMessage();

            Log(LogLevel.Verbose, "Info", "Converting message headers.");

            // With no From header, the configured From is used. If that is also empty, or if there
            // are two or more From addresses, an SmtpException is thrown, because MailMessage.From
            // holds a single address.
            if (copy.From.Count == 0 && string.IsNullOrEmpty(_configuration.From))
                throw new SmtpException("From must be specified when sending via SmtpDeliveryEngine.SystemSmtpClient.");

            if (copy.From.Count > 1)
                throw new SmtpException("From can be only one address when sending via SmtpDeliveryEngine.SystemSmtpClient.");

            if (copy.From.Count == 1)
                result.From = ConvertAddressFromCollection(copy.From, 0);
            else
                result.From = new SystemMailAddress(_configuration.From);

            // Entries whose address equals the group text "undisclosed recipients:;" (ignoring
            // case) are dropped from To, CC, Bcc and Reply-To, because that text names a group
            // rather than a mailbox.
            for (int i = 0; i < copy.To.Count; i++)
            {
                if (!AddressContainsUndisclosedRecipients(copy.To[i]))
                    result.To.Add(ConvertAddressFromCollection(copy.To, i));
            }

            for (int i = 0; i < copy.CC.Count; i++)
            {
                if (!AddressContainsUndisclosedRecipients(copy.CC[i]))
                    result.CC.Add(ConvertAddressFromCollection(copy.CC, i));
            }

            for (int i = 0; i < copy.Bcc.Count; i++)
            {
                if (!AddressContainsUndisclosedRecipients(copy.Bcc[i]))
                    result.Bcc.Add(ConvertAddressFromCollection(copy.Bcc, i));
            }

            for (int i = 0; i < copy.ReplyTo.Count; i++)
            {
                if (!AddressContainsUndisclosedRecipients(copy.ReplyTo[i]))
                    result.ReplyToList.Add(ConvertAddressFromCollection(copy.ReplyTo, i));
            }

            if (copy.Sender != null)
                result.Sender = ConvertAddress(copy.Sender);

            if (copy.Subject != null)
                result.Subject = copy.Subject;

            // Any priority outside these three cases leaves result.Priority at its default.
            switch (copy.Priority)
            {
                case MimePriority.High:
                    result.Priority = System.Net.Mail.MailPriority.High;
                    break;
                case MimePriority.Normal:
                    result.Priority = System.Net.Mail.MailPriority.Normal;
                    break;
                case MimePriority.Low:
                    result.Priority = System.Net.Mail.MailPriority.Low;
                    break;
            }

            foreach (MimeHeader header in copy.Headers)
            {
                if (ConvertedHeaders.Contains(header.Name))
                    continue;

                // A remaining header is copied only when its name passes the ASCII check and both
                // its name and raw value are non-empty. The raw text is added unchanged.
                if (MailUtil.ValidateHeaderAsciiText(header.Name, false)
                    && !string.IsNullOrEmpty(header.Name)
                    && !string.IsNullOrEmpty(header.Raw))
                {
                    result.Headers.Add(header.Name, header.Raw);
                }
            }

            Log(LogLevel.Verbose, "Info", "Converting the message.");

            System.Net.Mail.AlternateView view;
            // A single-part body becomes one view with its content stream and raw Content-Type,
            // falling back to text/plain when the header is absent. Enveloped and signed messages
            // go in as their encoded content info under the message's Content-Type. Any other kind
            // throws.
            if (copy.Kind == MimeEntityKind.Body)
            {
                Stream content = copy.GetContentStream();
                MimeHeader contentType = copy.Headers["Content-type"];
                if (contentType != null)
                    view = new System.Net.Mail.AlternateView(content, contentType.Raw);
                else
                    view = new System.Net.Mail.AlternateView(content, "text/plain");
            }
            else if (copy.Kind == MimeEntityKind.Enveloped)
            {
                view = new System.Net.Mail.AlternateView(new MemoryStream(copy.EnvelopedContentInfo.Encode()), copy.Headers["Content-type"].Raw);
            }
            else if (copy.Kind == MimeEntityKind.Signed)
            {
                view = new System.Net.Mail.AlternateView(new MemoryStream(copy.SignedContentInfo.Encode()), copy.Headers["Content-type"].Raw);
            }
            else
            {
                throw new InvalidOperationException("Unexpected message kind.");
            }

            // The encoding is cast by number, so the two transfer encoding types must use the same
            // numbering for the value to carry over.
            view.TransferEncoding = (System.Net.Mime.TransferEncoding)copy.TransferEncoding;
            result.AlternateViews.Add(view);
            return result;
        }

        private bool AddressContainsUndisclosedRecipients(MailAddress mailAddress)
        {
            return mailAddress.Address.Equals("undisclosed recipients:;", StringComparison.OrdinalIgnoreCase);
        }

        private SystemMailAddress ConvertAddress(MailAddress mailAddress)
        {
            string error = "Error converting Rebex MailAddress to System MailAddress.";
            try
            {
                // There are three forms. An empty address whose display name contains both "@" and
                // "." is parsed as the address itself. An address with no display name is used
                // alone. Otherwise both are passed together.
                if (string.IsNullOrEmpty(mailAddress.Address)
                    && !string.IsNullOrEmpty(mailAddress.DisplayName)
                    && mailAddress.DisplayName.Contains("@")
                    && mailAddress.DisplayName.Contains("."))
                {
                    return new SystemMailAddress(mailAddress.DisplayName);
                }

                if (!string.IsNullOrEmpty(mailAddress.Address) && string.IsNullOrEmpty(mailAddress.DisplayName))
                    return new SystemMailAddress(mailAddress.Address);

                return new SystemMailAddress(mailAddress.Address, mailAddress.DisplayName);
            }
            catch (ArgumentNullException ex)
            {
                error += " Address or name is null.";
                throw new SmtpException(error, ex);
            }
            catch (FormatException ex)
            {
                // Detail is appended only when the framework's message text matches exactly;
                // otherwise the generic text is kept.
                if (ex.Message == "The specified string is not in the form required for an e-mail address.")
                    error += " Invalid address format.";
                else if (ex.Message.StartsWith("An invalid character was found in the mail header"))
                    error += " Address contains invalid character.";

                throw new SmtpException(error, ex);
            }
            catch (ArgumentException ex)
            {
                if (ex.Message.StartsWith("The parameter 'address' cannot be an empty string."))
                    error += " Address is empty.";

                throw new SmtpException(error, ex);
            }
        }

        private SystemMailAddress ConvertAddressFromCollection(MailAddressCollection mailAddressCollection, int index)
        {
            return ConvertAddress(mailAddressCollection[index]);
        }

        internal void Send()
        {
            try
            {
                Log(LogLevel.Info, "Info", "Sending via SmtpDeliveryEngine.SystemSmtpClient.");
                Send(_systemMailMessage);
            }
            catch (System.Net.Mail.SmtpFailedRecipientException ex)
            {
                System.Net.Mail.SmtpFailedRecipientsException multiple = ex as System.Net.Mail.SmtpFailedRecipientsException;
                Rebex.Net.SmtpRejectedRecipient[] rejected;
                if (multiple != null && multiple.InnerExceptions != null && multiple.InnerExceptions.Length > 0)
                {
                    rejected = new Rebex.Net.SmtpRejectedRecipient[multiple.InnerExceptions.Length];
                    for (int i = 0; i < multiple.InnerExceptions.Length; i++)
                        rejected[i] = new Rebex.Net.SmtpRejectedRecipient(multiple.InnerExceptions[i].FailedRecipient, multiple.InnerExceptions[i]);
                }
                else
                {
                    rejected = new[] { new Rebex.Net.SmtpRejectedRecipient(ex.FailedRecipient, ex) };
                }
                throw new SmtpException("One or more recipients rejected. Call SmtpException.GetRejectedRecipients() to get a collection of rejected email addresses.", SmtpExceptionStatus.OperationFailure, rejected);
            }
            catch (System.Net.Mail.SmtpException ex)
            {
                // Other SmtpClient errors are translated, logged and thrown as the translated
                // exception; any other exception is logged and rethrown unchanged.
                SmtpException translated = TranslateException(ex);
                ProcessException(translated);
                throw translated;
            }
            catch (Exception ex)
            {
                ProcessException(ex);
                throw;
            }
        }

        private void Send(SystemMailMessage message)
        {
            // The client is disposed when the send finishes or throws.
            using (System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient())
            {
                // Any delivery method other than Network writes the message into
                // PickupDirectoryPath, with SSL switched off.
                if (_configuration.DeliveryMethod == Rebex.Net.SmtpDeliveryMethod.Network)
                {
                    client.Host = _configuration.ServerName;
                    client.Port = _configuration.ServerPort;

                    // GssApi, CramMD5, DigestMD5 and implicit SslMode are refused with
                    // ArgumentException before anything is sent. Any other SslMode that is not
                    // None only sets EnableSsl.
                    if (_configuration.AuthenticationMethod == Rebex.Net.SmtpAuthentication.GssApi)
                        throw new ArgumentException("System.Net.SmtpClient does not support GssApi authentication.");

                    if (_configuration.AuthenticationMethod == Rebex.Net.SmtpAuthentication.CramMD5)
                        throw new ArgumentException("System.Net.SmtpClient does not support CramMD5 authentication.");

                    if (_configuration.AuthenticationMethod == Rebex.Net.SmtpAuthentication.DigestMD5)
                        throw new ArgumentException("System.Net.SmtpClient does not support DigestMD5 authentication.");

                    if (_configuration.ClientCertificate != null)
                    {
                        foreach (Certificate certificate in _configuration.ClientCertificate)
                            client.ClientCertificates.Add((X509Certificate2)certificate);
                    }

                    if (_configuration.SslMode == Rebex.Net.SslMode.Implicit)
                        throw new ArgumentException("System.Net.SmtpClient does not support implicit SmtpSecurity.");

                    if (_configuration.SslMode != Rebex.Net.SslMode.None)
                        client.EnableSsl = true;

                    // Default credentials take precedence. Explicit credentials are set only with
                    // a non-empty user name and a non-null password; otherwise no credentials are
                    // assigned.
                    if (_configuration.UseDefaultCredentials)
                    {
                        client.UseDefaultCredentials = true;
                    }
                    else if (!string.IsNullOrEmpty(_configuration.UserName) && _configuration.Password != null)
                    {
                        client.Credentials = new System.Net.NetworkCredential(_configuration.UserName, _configuration.Password);
                    }
                }
                else
                {
                    client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    client.PickupDirectoryLocation = _configuration.PickupDirectoryPath;
                    client.EnableSsl = false;
                    client.Host = "none";
                }

                client.Send(message);
            }
        }

        private void ProcessException(Exception ex)
        {
            Log(LogLevel.Error, "Info", ex.ToString());
        }

        private SmtpException TranslateException(System.Net.Mail.SmtpException ex)
        {
            string message = "Failure sending via SystemSmtpClient.";
            SmtpExceptionStatus status = SmtpExceptionStatus.UnclassifiableError;

            // Only the generic "Failure sending mail." error gets a specific status and message,
            // and only when its inner WebException has status ConnectFailure, ConnectionClosed or
            // NameResolutionFailure. For example, a name resolution failure becomes
            // NameResolutionFailure with "Unable to resolve domain."; anything else stays
            // UnclassifiableError.
            if (ex.Message == "Failure sending mail.")
            {
                System.Net.WebException webException = ex.InnerException as System.Net.WebException;
                if (webException != null)
                {
                    switch (webException.Status)
                    {
                        case System.Net.WebExceptionStatus.ConnectFailure:
                            status = SmtpExceptionStatus.ConnectFailure;
                            message = "Not connected to the server.";
                            break;
                        case System.Net.WebExceptionStatus.ConnectionClosed:
                            status = SmtpExceptionStatus.ConnectionClosed;
                            message = "The server has closed the connection.";
                            break;
                        case System.Net.WebExceptionStatus.NameResolutionFailure:
                            status = SmtpExceptionStatus.NameResolutionFailure;
                            message = "Unable to resolve domain.";
                            break;
                    }
                }
            }

            return new SmtpException(message, ex, status);
        }

        private void Log(LogLevel level, string area, string format, params object[] args)
        {
            ILogWriter writer = LogWriter;
            // Nothing is written when there is no writer or when the writer's level is above the
            // requested one.
            if (writer == null || writer.Level > level)
                return;

            // Formatting happens only when arguments are given, so a message such as ex.ToString()
            // that contains braces is written as it is rather than passed through string.Format.
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            writer.Write(level, GetType(), 0, area, text);
        }
    }
}
