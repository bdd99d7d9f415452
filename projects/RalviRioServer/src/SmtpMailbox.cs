/*
 * Lets an SMTP client stand in as a mailbox, so that writing a message into it means sending it.
 * The constructor builds the client, wires command logging, optional socket monitoring and a debug
 * log, and sets the client domain from the local host name. Callers connect through either Connect
 * overload, then call Authenticate, then set EmailAddress before CreateMessage loads each MIME
 * stream and sends it. The only folder is a fixed outbox. Enumeration yields no messages, and
 * reading, deleting and purging throw NotSupportedException.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using RalviRio.Connectors.Mailboxes;
using Rebex.Mime;
using Rebex.Net;

sealed class SmtpMailbox : IMailbox, IDisposable
{
   IConnectionMonitor _connectionMonitor;

   Smtp smtp;
   DebugLog connlog;

   string emailAddress;
   string welcomeMessage;

   public SmtpMailbox(bool writeConnectionDebugLog, IConnectionMonitor connectionMonitor)
   {
      _connectionMonitor = connectionMonitor;
      smtp = new Smtp();
      if (_connectionMonitor != null)
      {
         smtp.SetSocketFactory(new MonitoredSocketFactory(connectionMonitor));
      }
      smtp.CommandSent += SmtpCommandSent;
      if (writeConnectionDebugLog)
      {
         connlog = new DebugLog();
         smtp.LogWriter = connlog;
      }
      // A null normalized name falls back to "localhost". Otherwise only ASCII letters, digits,
      // dots and hyphens are kept. For example, "my_host.lan" becomes "myhost.lan", and a name
      // with none of those characters also ends as "localhost".
      string hostName = StringNormalizer.Normalize(Dns.GetHostName());
      if (hostName == null)
      {
         hostName = "localhost"; // not all servers may do reverse DNS
      }
      else
      {
         StringBuilder sb = new StringBuilder();
         for (int i = 0; i < hostName.Length; i++)
         {
            if ("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789.-".IndexOf(hostName[i]) != -1)
            {
               sb.Append(hostName[i]);
            }
         }
         if (sb.Length == 0)
         {
            sb.Append("localhost"); // not all servers may do reverse DNS
         }
         hostName = sb.ToString();
      }
      smtp.ClientDomain = hostName;
   }

   private void SmtpCommandSent(object sender, SmtpCommandSentEventArgs e)
   {
      Logger.Info("SMTP command sent: $", e.Command);
      // Each event reports exactly one command to the monitor.
      if (_connectionMonitor != null) { _connectionMonitor.CommandsSent(1); }
   }

   public void SetTimeout(int value)
   {
      smtp.Timeout = value;
   }

   public AccessMode SupportMask
   {
      get { return AccessMode.RandomAccess; }
   }

   public void Dispose()
   {
      if (smtp != null)
      {
         // A failed Disconnect is only logged, so disposal still goes ahead. If disposal itself
         // throws, the outer catch nulls the field so a later Dispose skips the client.
         try
         {
            try
            {
               smtp.Disconnect();
            }
            catch (Exception exception)
            {
               Logger.Exception("SmtpMailbox.Dispose:Disconnect", exception);
            }
            DisposeHelper.DisposeAndNull(ref smtp);
         }
         catch
         {
            smtp = null; // don't re-attempt, no matter how the smtp's internal disposing state looks like
         }
      }
      DisposeHelper.DisposeAndNull(ref connlog);
      GC.SuppressFinalize(this);
   }

   public bool IsReady
   {
      // Only the Connected state counts as ready, so this is false before Connect and after
      // Dispose has disconnected.
      get { return smtp.State == SmtpState.Connected; }
   }

   public string EmailAddress
   {
      get { return this.emailAddress; }
      set { this.emailAddress = value; }
   }

   public void Connect(string hostAndPort, string protocol, ICertificateVerifier certverifier)
   {
      // Port 465 is the default only for the exact protocol string "SMTP-SSL". Any other value
      // gets 25.
      int defaultPort = (protocol == "SMTP-SSL" ? 465 : 25);
      var ep = ServerAddress.Parse(hostAndPort, defaultPort, ServerAddress.AddressFormat.Legacy);
      Connect(ep.Host, ep.Port, protocol, certverifier);
   }

   public void Connect(string host, int port, string protocol, ICertificateVerifier certverifier)
   {
      this.smtp.Settings.SslServerCertificateVerifier = certverifier;
      Logger.Info("Connecting to $:$, protocol: $", host, port, protocol);
      // The server greeting returned by Connect is kept for the WelcomeMessage property.
      this.welcomeMessage = this.smtp.Connect(host, port, HashHelper.GetSslModeFromProtocol(protocol));
   }

   public string WelcomeMessage
   {
      get { return this.welcomeMessage; }
   }

   public void Authenticate(string userName, string password)
   {
      Logger.Info("Authenticating user $", userName ?? "(NTLM)");
      try
      {
         if (connlog != null)
         {
            connlog.Level = Rebex.LogLevel.Info; // to avoid writing out the password to the log
         }
         try
         {
            // A null user name selects a secure login that sends no credentials, which is why the
            // log line above prints "(NTLM)".
            if (userName != null)
            {
               this.smtp.Login(userName, password, SmtpAuthentication.Auto);
            }
            else
            {
               // try secure authentication
               this.smtp.Login(SmtpAuthentication.Secure);
            }
         }
         finally
         {
            if (connlog != null)
            {
               // Sits in finally so the debug log level is restored even when Login throws.
               connlog.Level = DebugLog.DefaultLogLevel;
            }
         }
      }
      catch (SmtpException ex)
      {
         // Only protocol errors are wrapped with a generic authentication message. Every other
         // SmtpException is rethrown unchanged.
         if (ex.Status == SmtpExceptionStatus.ProtocolError)
         {
            throw new ApplicationException(RalviRio.Connectors.Mailboxes.SR.GenericAuthenticateError(ex.Message));
         }
         throw;
      }
   }

   public FolderTree GetFolders()
   {
      FolderTree folderHierarchy = new FolderTree();
      var folder = folderHierarchy.CreateFolder("Outbox");
      folder.Key = "OUTBOX";
      return folderHierarchy;
   }

   public object CreateFolder(object parentKey, string name)
   {
      // The arguments are ignored. The same key that GetFolders assigns is always returned.
      return "OUTBOX";
   }

   public void SelectFolder(object key)
   {
      if (key == null)
      {
         throw new ArgumentNullException("key");
      }
   }

   public bool IsReadOnlyFolder
   {
      get { throw new InvalidOperationException(); }
   }

   public void CreateMessage(Stream stream, DateTime? internalDate)
   {
      MimeMessage message = new MimeMessage();
      // just skip bogus elements and continue
      message.Options |= MimeOptions.SkipBogusHeaderLines | MimeOptions.SkipGarbageAfterEncodedPart | MimeOptions.SkipBogusMessageStructure;
      // Rewinds before loading, so the caller's stream must be seekable. emailAddress is used as
      // both sender and recipient.
      stream.Seek(0, SeekOrigin.Begin);
      message.Load(stream);
      smtp.Send(message, emailAddress, emailAddress);
   }

   public int EnumMessages(IMessageCallback callback)
   {
      return 0;
   }

   public MessageEntry NextMessage()
   {
      return null;
   }

   public void GetMessage(object key, Stream stream)
   {
      throw new NotSupportedException();
   }

   public void DeleteMessage(object key)
   {
      throw new NotSupportedException();
   }

   public void Purge()
   {
      throw new NotSupportedException();
   }

   public void SetMessageStoreHint(object key, string storeHint)
   {
      throw new NotSupportedException();
   }

   /// <summary>
   /// Returns false and leaves text and critical untouched for anything that is not an
   /// SmtpException. For SMTP errors it fills text, always clears critical and returns true.
   /// </summary>
   public static bool AnalyzeException(Exception ex, ref string text, ref bool critical)
   {
      SmtpException sex = ex as SmtpException;
      if (sex == null)
      {
         return false;
      }
      if (sex.Status == SmtpExceptionStatus.ProtocolError)
      {
         text = RalviRio.Connectors.Mailboxes.SR.GenericServerError("SMTP", sex.Message);
      }
      else
      {
         text = sex.Message;
      }
      critical = false;
      return true;
   }

   public void CancelAsync()
   {
   }
}
