/*
 * Wraps one Exchange Web Services endpoint as a client. Each public operation fills an XML request
 * template, and ExecuteRequest sends it between a fixed SOAP prefix and suffix, retrying a small
 * set of server response codes until the timeout runs out. SendRequest handles the HTTP exchange,
 * authentication, cookies and optional traffic logging, and passes the reply to a forward-only
 * reader. ReadSoapEnvelope checks the server version element and gives each matching body element
 * to a reader written for that operation. The constructor must fetch the root folder id, which
 * also records the server version. In public folder mode, folder listings learn each folder's
 * content mailbox from its replica list, and later item requests are routed by it through cached
 * headers.
 */
namespace RalviRio.Connectors.Mailboxes
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Net;
  using System.Net.Security;
  using System.Security;
  using System.Text;
  using System.Threading;
  using System.Xml;
  using RalviRio.Common;
  using RalviRio.Core;

  // Limited EWS API implementation.
  public sealed class EwsInternal : IDisposable
  {
    /// <summary>
    /// Property tags compared with the tag parsed from ExtendedProperty elements in replies and
    /// written into requests by ExtendedPropertyXml; ReadItemInfoResponseMessage switches on them.
    /// </summary>
    private const int PidTagSubject = 0x0037;
    private const int PidTagClientSubmitTime = 0x0039;
    private const int PidTagTransportMessageHeaders = 0x007D;
    private const int PidTagMessageDeliveryTime = 0x0E06;
    private const int PidTagMessageFlags = 0x0E07;
    private const int PidTagSentMailEntryId = 0x0E0A;
    private const int PidTagEntryId = 0x0FFF;
    private const int PidTagInternetMessageId = 0x1035;
    private const int PidTagFlagStatus = 0x1090;
    private const int PidTagLastModificationTime = 0x3008;
    private const int PidTagSearchKey = 0x300B;
    private const int PidTagLongtermEntryIDFromTable = 0x6670;
    private const int PidTagReplicaList = 0x6698;

    /// <summary>
    /// Shared by every reader. DTDs are refused and no resolver is set, so a reply cannot pull in
    /// external entities. Comments and whitespace are dropped, so ReadNextXmlNode only has to skip
    /// text between element boundaries.
    /// </summary>
    private static readonly XmlReaderSettings XmlReaderSettings = new XmlReaderSettings
    {
      ConformanceLevel = ConformanceLevel.Auto,
      IgnoreComments = true,
      IgnoreWhitespace = true,
      DtdProcessing = DtdProcessing.Prohibit,
      XmlResolver = null,
    };

    private static readonly string NamespaceTypes = @"http://schemas.microsoft.com/exchange/services/2006/types";

    private static readonly string NamespaceMessages = @"http://schemas.microsoft.com/exchange/services/2006/messages";

    /// <summary>
    /// Request fragment asking for the replica list property. It is put into folder requests only
    /// in public folder mode with a known publicFolderDomain, because turning its value into a
    /// mailbox key needs that domain.
    /// </summary>
    private static readonly string PublicFolderMailboxPropertyXml = ExtendedPropertyXml(PidTagReplicaList, ResourceStrings.Get(115531));

    /// <summary>
    /// Tail of the CreateItem request. Besides the closing text, it sets the message flags, client
    /// submit time and delivery time properties; CreateItem puts the received time into its
    /// placeholders.
    /// </summary>
    private static readonly string CreateItemXmlPart2 = string.Concat(new string[]
    {
      ResourceStrings.Get(115540),
      ExtendedPropertyXml(PidTagMessageFlags, ResourceStrings.Get(115589)),
      ResourceStrings.Get(115602),
      ExtendedPropertyXml(PidTagClientSubmitTime, ResourceStrings.Get(115687)),
      ResourceStrings.Get(115704),
      ExtendedPropertyXml(PidTagMessageDeliveryTime, ResourceStrings.Get(115687)),
      ResourceStrings.Get(115789),
    });

    private static readonly string FindItemsXml = ResourceStrings.Get(115931);

    /// <summary>
    /// Head of the GetItem request, naming the extended properties to fetch.
    /// ReadItemInfoResponseMessage maps each returned tag back to a MailboxFolderItemProperties
    /// member, so a property added here also needs a case there. Item id elements go between this
    /// head and GetItemXmlPart2.
    /// </summary>
    private static readonly string GetItemXmlPart1 = string.Concat(new string[]
    {
      ResourceStrings.Get(116813),
      ExtendedPropertyXml(PidTagEntryId, ResourceStrings.Get(115531)),
      ExtendedPropertyXml(PidTagSubject, ResourceStrings.Get(116922)),
      ExtendedPropertyXml(PidTagInternetMessageId, ResourceStrings.Get(116922)),
      ExtendedPropertyXml(PidTagSearchKey, ResourceStrings.Get(115531)),
      ExtendedPropertyXml(PidTagLongtermEntryIDFromTable, ResourceStrings.Get(115531)),
      ExtendedPropertyXml(PidTagSentMailEntryId, ResourceStrings.Get(115531)),
      ExtendedPropertyXml(PidTagLastModificationTime, ResourceStrings.Get(115687)),
      ExtendedPropertyXml(PidTagMessageDeliveryTime, ResourceStrings.Get(115687)),
      ExtendedPropertyXml(PidTagClientSubmitTime, ResourceStrings.Get(115687)),
      ExtendedPropertyXml(PidTagFlagStatus, ResourceStrings.Get(115589)),
      ExtendedPropertyXml(PidTagTransportMessageHeaders, ResourceStrings.Get(116922)),
      ResourceStrings.Get(116931),
    });

    private static readonly string GetItemXmlPart2 = ResourceStrings.Get(117000);

    private ConnectionMonitor connectionMonitor;
    private string url;
    private EwsAuthentication authentication;
    /// <summary>
    /// One cookie container for the whole instance, so cookies the server sets on one request are
    /// sent on every later request.
    /// </summary>
    private CookieContainer cookies;
    private string mailboxEmailAddress;
    private bool useDelegateAccess;
    private bool publicFolders;
    private int timeout;
    private RemoteCertificateValidationCallback serverCertificateValidationCallback;
    /// <summary>
    /// Fixed bytes sent before and after every request body. They are built once in the constructor
    /// and also count toward ContentLength.
    /// </summary>
    private byte[] requestPrefix;
    private byte[] requestSuffix;
    private ConnectionDebugLog debugLog;
    /// <summary>
    /// Random name for each instance that keeps its kept-alive connections apart, so Dispose or a
    /// failed constructor closes only this instance's connections.
    /// </summary>
    private string connectionGroupName;
    private Version exchangeServerVersion;
    private string rootFolderId;
    /// <summary>
    /// Ensures the throttling status message appears at most once per instance, however many
    /// retries follow.
    /// </summary>
    private bool throttlingReported;
    /// <summary>
    /// Extra HTTP header sets. The hierarchy set serves root and folder-id lookups, the content set
    /// serves folder listings and folder find or create, and mailboxHeaders serves mailbox mode.
    /// Any of them may stay null, and a null set adds no headers.
    /// </summary>
    private readonly IDictionary<string, string> publicFolderHierarchyHeaders;
    private readonly IDictionary<string, string> publicFolderContentHeaders;
    private readonly IDictionary<string, string> mailboxHeaders;
    /// <summary>
    /// The part after '@' of the hierarchy anchor address. It is set only when both public folder
    /// addresses were given and the anchor splits into exactly two parts. Without it, no replica
    /// list is requested and no mailbox is resolved.
    /// </summary>
    private readonly string publicFolderDomain;
    /// <summary>
    /// Maps a folder id to its content mailbox key, filled from replica lists; the first entry for
    /// a folder wins.
    /// </summary>
    private readonly IDictionary<string, string> folderMailboxes;
    /// <summary>
    /// Maps a mailbox key to its routing headers. It also holds empty sets for failed resolutions,
    /// so those mailboxes are not tried again.
    /// </summary>
    private readonly IDictionary<string, IDictionary<string, string>> mailboxHeadersCache;

    /// <summary>
    /// Checks the arguments, builds the fixed request bytes and header sets, then contacts the
    /// server once through GetRootFolderId. Every field that method reads must be set before the
    /// call. Any failure there closes the new connection group, disposes the debug log and
    /// rethrows.
    /// </summary>
    public EwsInternal(string url, EwsAuthentication ewsAuthentication, string mailboxEmailAddress, bool useDelegateAccess, bool publicFolders, int timeout, RemoteCertificateValidationCallback serverCertificateValidationCallback, bool writeConnectionDebugLog, ConnectionMonitor connectionMonitor, string publicFolderHierarchyXAnchorMailbox, string publicFolderHierarchyXPublicFolderMailbox)
    {
      if (url == null)
      {
        throw new ArgumentNullException(ResourceStrings.Get(15755));
      }

      if (ewsAuthentication == null)
      {
        throw new ArgumentNullException(ResourceStrings.Get(109964));
      }

      this.url = url;
      authentication = ewsAuthentication;
      cookies = new CookieContainer();
      this.mailboxEmailAddress = mailboxEmailAddress;
      this.useDelegateAccess = useDelegateAccess;
      this.publicFolders = publicFolders;
      this.timeout = timeout;
      this.serverCertificateValidationCallback = serverCertificateValidationCallback;
      this.connectionMonitor = connectionMonitor;
      DebugLog.Write(ResourceStrings.Get(109989), this.url);
      DebugLog.Write(ResourceStrings.Get(110006), this.mailboxEmailAddress, this.publicFolders, this.timeout);

      var prefix = new StringBuilder();
      prefix.Append(ResourceStrings.Get(110091));
      prefix.Append(ResourceStrings.Get(110144));
      prefix.Append(ResourceStrings.Get(110418));
      prefix.Append(ResourceStrings.Get(110435));
      // With delegate access the mailbox address goes into each folder id instead (see
      // FolderIdXml), so the element carrying it is added to the prefix only without delegate
      // access.
      if (this.mailboxEmailAddress != null && !this.useDelegateAccess)
      {
        prefix.Append(ResourceStrings.Get(110508) + SecurityElement.Escape(this.mailboxEmailAddress) + ResourceStrings.Get(110597));
      }

      prefix.Append(ResourceStrings.Get(110690));
      prefix.Append(ResourceStrings.Get(110707));
      // The encoding must match the body's, because ContentLength adds the byte lengths of prefix,
      // body and suffix.
      requestPrefix = Encoding.UTF8.GetBytes(prefix.ToString());
      requestSuffix = Encoding.UTF8.GetBytes(ResourceStrings.Get(110720));

      // Mailbox mode without delegate access also sends the mailbox address as an extra header. In
      // every other case mailboxHeaders stays null.
      if (!publicFolders && this.mailboxEmailAddress != null && !this.useDelegateAccess)
      {
        mailboxHeaders = new Dictionary<string, string> { { ResourceStrings.Get(110753), this.mailboxEmailAddress } };
      }

      // Hierarchy headers put the anchor address in both entries. Content headers keep the anchor
      // in the first entry and the public folder mailbox in the second. An anchor with no '@', or
      // with two, leaves publicFolderDomain null.
      if (publicFolders && publicFolderHierarchyXAnchorMailbox != null)
      {
        publicFolderHierarchyHeaders = new Dictionary<string, string>
        {
          { ResourceStrings.Get(110753), publicFolderHierarchyXAnchorMailbox },
          { ResourceStrings.Get(110774), publicFolderHierarchyXAnchorMailbox },
        };
        if (publicFolderHierarchyXPublicFolderMailbox != null)
        {
          string[] addressParts = publicFolderHierarchyXAnchorMailbox.Split('@');
          if (addressParts.Length == 2)
          {
            publicFolderDomain = addressParts[1];
          }

          publicFolderContentHeaders = new Dictionary<string, string>
          {
            { ResourceStrings.Get(110753), publicFolderHierarchyXAnchorMailbox },
            { ResourceStrings.Get(110774), publicFolderHierarchyXPublicFolderMailbox },
          };
        }
      }

      folderMailboxes = new Dictionary<string, string>();
      mailboxHeadersCache = new Dictionary<string, IDictionary<string, string>>();
      if (writeConnectionDebugLog)
      {
        debugLog = new ConnectionDebugLog();
      }

      try
      {
        connectionGroupName = Guid.NewGuid().ToString();
        try
        {
          // This first request also sets exchangeServerVersion through ReadSoapEnvelope, so a
          // server that is rejected or unreachable makes construction fail.
          rootFolderId = GetRootFolderId();
          DebugLog.Write(ResourceStrings.Get(110803), exchangeServerVersion);
        }
        catch
        {
          // Only this instance's group is closed. The name is cleared afterwards so it is not used
          // again.
          ServicePointManager.FindServicePoint(this.url, null).CloseConnectionGroup(connectionGroupName);
          connectionGroupName = null;
          throw;
        }
      }
      catch
      {
        // Runs on any failure, including the inner one after the connections were closed.
        Disposer.DisposeAndNull(ref debugLog);
        throw;
      }
    }

    /// <summary>
    /// Taken from the most recent reply that carried a server version element. It is therefore set
    /// once the constructor returns, and later replies can change it.
    /// </summary>
    public Version ExchangeServerVersion
    {
      get
      {
        return exchangeServerVersion;
      }
    }

    /// <summary>
    /// Folder id returned by GetRootFolderId during construction. It is null if that reply carried
    /// no folder id element.
    /// </summary>
    public string RootFolderId
    {
      get
      {
        return rootFolderId;
      }
    }

    /// <summary>
    /// Closes this instance's connection group and its debug log. The authentication object and
    /// cookies are not touched.
    /// </summary>
    public void Dispose()
    {
      ServicePointManager.FindServicePoint(url, null).CloseConnectionGroup(connectionGroupName);
      connectionGroupName = null;
      Disposer.DisposeAndNull(ref debugLog);
    }

    /// <summary>
    /// Chooses the headers that route an item request to the mailbox holding a public folder's
    /// content. A folder never seen in a listing, a missing resolver or a missing domain gives a
    /// new empty set, which is not cached. A resolved or failed lookup is cached per mailbox, so
    /// each mailbox is resolved at most once per instance.
    /// </summary>
    private IDictionary<string, string> GetPublicFolderMailboxHeaders(string folderId)
    {
      string mailbox;
      if (!folderMailboxes.TryGetValue(folderId, out mailbox))
      {
        return new Dictionary<string, string>();
      }

      IDictionary<string, string> cachedHeaders;
      if (mailboxHeadersCache.TryGetValue(mailbox, out cachedHeaders))
      {
        // This branch is also taken for the root folder, whose mailbox GetRootFolderId mapped to
        // the hierarchy headers.
        return cachedHeaders;
      }

      if (PublicFolderMailboxResolver.Current == null)
      {
        return new Dictionary<string, string>();
      }

      if (publicFolderDomain == null)
      {
        return new Dictionary<string, string>();
      }

      IDictionary<string, string> headers = new Dictionary<string, string>();
      try
      {
        string resolvedMailbox;
        // On success both header entries carry the resolved address. If TryResolve returns false,
        // the empty set is cached just as it is after an exception.
        if (PublicFolderMailboxResolver.Current.TryResolve(mailbox, authentication.GetCredentials(), serverCertificateValidationCallback, true, out resolvedMailbox))
        {
          headers.Add(ResourceStrings.Get(110753), resolvedMailbox);
          headers.Add(ResourceStrings.Get(110774), resolvedMailbox);
        }
      }
      catch (Exception exception)
      {
        DebugLog.WriteMessage(string.Concat(ResourceStrings.Get(110848), mailbox, ResourceStrings.Get(9607)));
        DebugLog.WriteException(ResourceStrings.Get(110941), exception, ResourceStrings.Get(110958), 214);
        // Removes any entries already added, so a half-filled set is never cached.
        headers.Clear();
      }

      mailboxHeadersCache.Add(mailbox, headers);
      return headers;
    }

    /// <summary>
    /// Moves to the next element start or end tag, skipping text and other nodes, and returns false
    /// at the end of the stream or subtree. Callers read element text explicitly with ReadString or
    /// a base64 read.
    /// </summary>
    private static bool ReadNextXmlNode(XmlReader reader)
    {
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement)
        {
          return true;
        }
      }

      return false;
    }

    private void ExecuteRequest(string operationName, string body, bool useStandardReader, IDictionary<string, string> headers, Action<XmlReader> readResponse)
    {
      byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
      // The string body is encoded as UTF-8 and sent as a stream, so both overloads share one
      // retry path.
      ExecuteRequest(operationName, new MemoryStream(bodyBytes), useStandardReader, headers, readResponse);
    }

    /// <summary>
    /// Sends the request and retries only on a ProtocolXmlException with one of four response
    /// codes; any other exception, including transport errors, propagates at once. The deadline is
    /// the start time plus timeout milliseconds, so with a timeout of 0 the first retryable failure
    /// is rethrown without waiting.
    /// </summary>
    private void ExecuteRequest(string operationName, Stream body, bool useStandardReader, IDictionary<string, string> headers, Action<XmlReader> readResponse)
    {
      DateTime start = DateTime.UtcNow;
      DateTime deadline = start.AddMilliseconds(timeout);
      int attempts = 0;
      while (true)
      {
        // Checked on every attempt, so a cancelled operation stops before sending again.
        Cancellation.ThrowIfCancellationRequested();
        try
        {
          SendRequest(operationName, body, useStandardReader, headers, readResponse);
        }
        catch (ProtocolXmlException exception)
        {
          string responseCode = exception.ResponseCode;
          // This code is treated as throttling. It is retried like the others and also posts a
          // status message, once per instance.
          if (responseCode == ResourceStrings.Get(111007))
          {
            if (!throttlingReported)
            {
              StatusMessages.Current.Add(EwsMessages.EwsClientAccessThrottlingDetected, false).Flags = new string[] { ResourceStrings.Get(93778) };
              throttlingReported = true;
            }
          }
          else if (responseCode != ResourceStrings.Get(111028) && responseCode != ResourceStrings.Get(111065) && responseCode != ResourceStrings.Get(111090))
          {
            throw;
          }

          // The wait grows by 200 ms per attempt and is capped at 5000 ms. Attempt 1 waits 200,
          // attempt 3 waits 600, and attempt 25 and later wait 5000. The deadline is checked
          // before sleeping, so the last sleep can end after it.
          attempts++;
          if (DateTime.UtcNow >= deadline)
          {
            throw;
          }

          // Checked again so that a cancellation raised during the failed attempt does not first
          // wait out the sleep.
          Cancellation.ThrowIfCancellationRequested();
          Thread.Sleep(Math.Min(attempts * 200, 5000));
          continue;
        }

        // Reached only after SendRequest returned without an exception.
        break;
      }
    }

    /// <summary>
    /// Performs one HTTP exchange: it sets up the request, writes prefix, body and suffix, then
    /// lets readResponse parse the reply. The body stream is rewound before each copy, so
    /// ExecuteRequest can pass the same stream to every attempt. A WebException from any step goes
    /// to authentication.HandleWebException. A ProtocolXmlException from ThrowIfSoapFault is not a
    /// WebException, so it reaches ExecuteRequest's retry logic.
    /// </summary>
    private void SendRequest(string operationName, Stream body, bool useStandardReader, IDictionary<string, string> headers, Action<XmlReader> readResponse)
    {
      DebugLog.Write(ResourceStrings.Get(111135), operationName);
      try
      {
        var request = (HttpWebRequest)WebRequest.Create(url);
        // Paired with Unregister in the finally block below, which runs whether the exchange
        // succeeds or throws.
        CertificateValidation.Register(request, serverCertificateValidationCallback);
        try
        {
          request.ConnectionGroupName = connectionGroupName;
          // No proxy is used; the request goes straight to url.
          request.Proxy = null;
          // A timeout of 0 leaves the HttpWebRequest defaults in place for both timeouts.
          if (timeout != 0)
          {
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
          }

          request.UserAgent = ResourceStrings.Get(111168);
          request.Method = ResourceStrings.Get(28937);
          // Runs before the caller's extra headers are added below.
          authentication.Authenticate(request);
          request.CookieContainer = cookies;
          request.KeepAlive = true;
          // Together with keep-alive, this lets authenticated connections be reused between
          // requests, within this instance's connection group.
          request.UnsafeAuthenticatedConnectionSharing = true;
          // Must equal the bytes actually written below. For example, a 100-byte prefix, a
          // 500-byte body and a 20-byte suffix give 620. body.Length needs a seekable stream; both
          // callers pass memory streams.
          request.ContentLength = requestPrefix.Length + body.Length + requestSuffix.Length;
          request.ContentType = ResourceStrings.Get(111233);
          // Compressed replies are unpacked before the monitored stream and the XML readers see
          // them.
          request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
          if (headers != null)
          {
            foreach (KeyValuePair<string, string> header in headers)
            {
              request.Headers.Add(header.Key, header.Value);
            }
          }

          // Disposing this stream ends the request body before GetResponse is called, so the write
          // must stay inside this using block.
          using (var requestStream = new MonitoredStream(request.GetRequestStream(), connectionMonitor))
          {
            if (debugLog != null)
            {
              var headerText = new StringBuilder();
              foreach (string name in request.Headers.AllKeys)
              {
                string value = request.Headers[name];
                // The value of one header, matched by name without regard to case, is replaced
                // with a fixed resource string before logging, so the real value never reaches the
                // log.
                if (string.Compare(name, ResourceStrings.Get(111246), StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                  value = ResourceStrings.Get(111267);
                }

                headerText.AppendLine(string.Concat(name, ResourceStrings.Get(11532), value));
              }

              byte[] headerBytes = Encoding.ASCII.GetBytes(headerText.ToString());
              debugLog.Write(headerBytes, 0, headerBytes.Length);
              debugLog.WriteLine();
              debugLog.Write(requestPrefix, 0, requestPrefix.Length);
              // The log copy reads the body first; the rewind before the send starts it over.
              body.Seek(0L, SeekOrigin.Begin);
              StreamUtil.Copy(body, debugLog.GetStream());
              debugLog.Write(requestSuffix, 0, requestSuffix.Length);
              debugLog.WriteLine();
              debugLog.WriteLine();
              debugLog.WriteLine();
            }

            requestStream.Write(requestPrefix, 0, requestPrefix.Length);
            body.Seek(0L, SeekOrigin.Begin);
            StreamUtil.Copy(body, requestStream);
            requestStream.Write(requestSuffix, 0, requestSuffix.Length);
          }

          // Counts the request once the body is fully written, before the reply is read.
          if (connectionMonitor != null)
          {
            connectionMonitor.IncrementRequestCount(1L);
          }

          WebResponse response;
          try
          {
            response = request.GetResponse();
          }
          catch (WebException exception)
          {
            // An HTTP 500 reply carrying a response code becomes a ProtocolXmlException; otherwise
            // the original WebException is rethrown.
            ThrowIfSoapFault(exception);
            throw;
          }

          using (response)
          {
            using (var responseStream = new MonitoredStream(response.GetResponseStream(), connectionMonitor))
            {
              if (debugLog == null)
              {
                ReadResponse(responseStream, useStandardReader, readResponse);
              }
              else
              {
                // With logging on, the whole reply is buffered in memory, written to the log, then
                // rewound and parsed from the buffer.
                using (var bufferedResponse = new MSMemoryStream())
                {
                  byte[] headerBytes = Encoding.ASCII.GetBytes(response.Headers.ToString());
                  debugLog.Write(headerBytes, 0, headerBytes.Length);
                  StreamUtil.Copy(responseStream, bufferedResponse);
                  bufferedResponse.Seek(0L, SeekOrigin.Begin);
                  StreamUtil.Copy(bufferedResponse, debugLog.GetStream());
                  debugLog.WriteLine();
                  debugLog.WriteLine();
                  debugLog.WriteLine();
                  bufferedResponse.Seek(0L, SeekOrigin.Begin);
                  ReadResponse(bufferedResponse, useStandardReader, readResponse);
                }
              }
            }
          }
        }
        finally
        {
          CertificateValidation.Unregister(request);
        }
      }
      catch (WebException exception)
      {
        authentication.HandleWebException(exception);
      }
    }

    /// <summary>
    /// Reads the body of an HTTP 500 reply and looks for a response code and a message in one
    /// namespace, keeping the first occurrence of each. A code that is found becomes a
    /// ProtocolXmlException, with a fixed message when none was sent. Every other outcome is
    /// swallowed so the caller rethrows the original WebException: no HTTP response, another
    /// status, unreadable content or a parse error.
    /// </summary>
    private void ThrowIfSoapFault(WebException exception)
    {
      try
      {
        var response = exception.Response as HttpWebResponse;
        if (response == null)
        {
          return;
        }

        if (response.StatusCode != HttpStatusCode.InternalServerError)
        {
          return;
        }

        using (var content = new MSMemoryStream())
        {
          using (Stream responseStream = new MonitoredStream(response.GetResponseStream(), connectionMonitor))
          {
            StreamUtil.Copy(responseStream, content);
          }

          if (debugLog != null)
          {
            content.Seek(0L, SeekOrigin.Begin);
            StreamUtil.Copy(content, debugLog.GetStream());
            debugLog.WriteLine();
            debugLog.WriteLine();
          }

          string responseCode = null;
          string message = null;
          try
          {
            content.Seek(0L, SeekOrigin.Begin);
            using (var textReader = new XmlTextReader(content))
            {
              // Leaves characters outside the XML range, line endings and attribute whitespace as
              // received, the same as the non-standard path in ReadResponse.
              textReader.Normalization = false;
              using (XmlReader reader = XmlReader.Create(textReader, XmlReaderSettings))
              {
                while (ReadNextXmlNode(reader))
                {
                  if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == ResourceStrings.Get(111276))
                  {
                    string localName = reader.LocalName;
                    if (localName == ResourceStrings.Get(109934))
                    {
                      // The ?? keeps the first code found, even if the fault repeats the element
                      // further down.
                      responseCode = responseCode ?? StringUtil.Normalize(reader.ReadString());
                    }
                    else if (localName == ResourceStrings.Get(111357))
                    {
                      message = message ?? StringUtil.Normalize(reader.ReadString());
                    }
                  }
                }
              }
            }
          }
          catch
          {
          }

          if (responseCode != null)
          {
            if (message == null)
            {
              message = ResourceStrings.Get(111370);
            }

            throw new ProtocolXmlException(ResourceStrings.Get(111407), responseCode, message);
          }
        }
      }
      catch (ProtocolXmlException)
      {
        // Lets the exception thrown above pass through the catch-all that follows.
        throw;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Parses with the shared settings. Only GetItemMimeContent asks for the standard reader. Every
    /// other operation goes through an XmlTextReader with Normalization off, which does not reject
    /// characters outside the XML character range and keeps line endings and attribute whitespace
    /// as received.
    /// </summary>
    private static void ReadResponse(Stream stream, bool useStandardReader, Action<XmlReader> readResponse)
    {
      if (useStandardReader)
      {
        using (XmlReader reader = XmlReader.Create(stream, XmlReaderSettings))
        {
          readResponse(reader);
        }
      }
      else
      {
        using (var textReader = new XmlTextReader(stream))
        {
          textReader.Normalization = false;
          using (XmlReader reader = XmlReader.Create(textReader, XmlReaderSettings))
          {
            readResponse(reader);
          }
        }
      }
    }

    /// <summary>
    /// Walks the whole envelope. A server version element updates exchangeServerVersion and rejects
    /// versions outside the accepted lists. Each element named bodyLocalName in the messages
    /// namespace is passed to readSoapBodyContents through a subtree reader placed on its start
    /// tag. Closing that reader leaves the outer reader at the body's end, so the scan goes on
    /// after it. An envelope with no matching body throws.
    /// </summary>
    private void ReadSoapEnvelope(XmlReader reader, string bodyLocalName, Action<XmlReader> readSoapBodyContents)
    {
      int bodyCount = 0;
      while (ReadNextXmlNode(reader))
      {
        if (reader.NodeType != XmlNodeType.Element)
        {
          continue;
        }

        if (reader.LocalName == ResourceStrings.Get(111420) && reader.NamespaceURI == NamespaceTypes)
        {
          // The version attribute is required even from major 15 on, where the numeric attributes
          // decide instead; a missing numeric attribute makes int.Parse throw.
          string version = reader.GetAttribute(ResourceStrings.Get(37625));
          if (version == null)
          {
            throw new InvalidServerVersionException();
          }

          exchangeServerVersion = new Version(
            int.Parse(reader.GetAttribute(ResourceStrings.Get(111445))),
            int.Parse(reader.GetAttribute(ResourceStrings.Get(111462))),
            int.Parse(reader.GetAttribute(ResourceStrings.Get(111479))),
            int.Parse(reader.GetAttribute(ResourceStrings.Get(111504))));
          // From major 15 the check joins major and minor with a separator and compares the result
          // with four accepted strings, so build numbers do not matter. Below 15, the version
          // attribute text itself must match one of four other accepted strings.
          if (exchangeServerVersion.Major >= 15)
          {
            string majorMinor = exchangeServerVersion.Major.ToString(CultureInfo.InvariantCulture) + ResourceStrings.Get(9607) + exchangeServerVersion.Minor.ToString(CultureInfo.InvariantCulture);
            if (majorMinor != ResourceStrings.Get(111529) && majorMinor != ResourceStrings.Get(111538) && majorMinor != ResourceStrings.Get(111547) && majorMinor != ResourceStrings.Get(111556))
            {
              throw new UnsupportedExchangeVersionException(exchangeServerVersion.ToString());
            }
          }
          else if (version != ResourceStrings.Get(111565) && version != ResourceStrings.Get(111590) && version != ResourceStrings.Get(111607) && version != ResourceStrings.Get(111632))
          {
            throw new UnsupportedExchangeVersionException(version);
          }
        }
        else if (reader.LocalName == bodyLocalName && reader.NamespaceURI == NamespaceMessages)
        {
          using (var subReader = reader.ReadSubtree())
          {
            // Places the subtree reader on the body's own start tag, which the body readers expect
            // when they check the response code.
            ReadNextXmlNode(subReader);
            readSoapBodyContents(subReader);
            bodyCount++;
          }
        }
      }

      if (bodyCount == 0)
      {
        throw new Exception(ResourceStrings.Get(111657));
      }
    }

    /// <summary>
    /// Mailbox mode uses one deep traversal. Public folder mode walks one level at a time, with one
    /// paging run per folder, and lists each folder followed by its whole subtree, depth first.
    /// </summary>
    public List<MailboxFolder> GetFolders(string parentFolderId)
    {
      if (publicFolders)
      {
        var folders = new List<MailboxFolder>();
        // The path argument only feeds the debug log line; it does not affect the request.
        AddFoldersRecursively(folders, parentFolderId, ResourceStrings.Get(111718));
        return folders;
      }

      return FindFolders(parentFolderId, true);
    }

    private void AddFoldersRecursively(List<MailboxFolder> folders, string parentFolderId, string path)
    {
      DebugLog.Write(ResourceStrings.Get(111739), path);
      foreach (MailboxFolder folder in FindFolders(parentFolderId, false))
      {
        folders.Add(folder);
        // Recursion depth equals the depth of the folder tree; each child's name is escaped before
        // it is added to the logged path.
        AddFoldersRecursively(folders, folder.Id, path + ResourceStrings.Get(7373) + FolderPath.EscapeName(folder.Name));
      }
    }

    /// <summary>
    /// Asks for 250 folders per page, starting each request at the offset the previous reply
    /// reported, until the server says the last folder is included. For example, 600 folders take
    /// requests at offsets 0, 250 and 500 if the server moves ahead by the page size each time.
    /// </summary>
    private List<MailboxFolder> FindFolders(string parentFolderId, bool deepTraversal)
    {
      var folders = new List<MailboxFolder>();
      int offset = 0;
      bool includesLastItemInRange = false;
      while (!includesLastItemInRange)
      {
        folders.AddRange(FindFolders(parentFolderId, deepTraversal, offset, 250, out offset, out includesLastItemInRange));
      }

      return folders;
    }

    /// <summary>
    /// Fills the template by plain text replacement, with parentFolderId inserted as given. A reply
    /// missing the offset, or with a last-item flag that is missing or unrecognized, throws
    /// IncompleteResponseException.
    /// </summary>
    private List<MailboxFolder> FindFolders(string parentFolderId, bool deepTraversal, int offset, int maxEntries, out int nextOffset, out bool includesLastItemInRange)
    {
      Cancellation.ThrowIfCancellationRequested();
      var response = new FindMailboxFolderStructureExchangeResponse();
      string requestXml = ResourceStrings.Get(111784)
        .Replace(ResourceStrings.Get(112726), deepTraversal ? ResourceStrings.Get(112756) : ResourceStrings.Get(112743))
        .Replace(ResourceStrings.Get(112765), offset.ToString())
        .Replace(ResourceStrings.Get(112778), maxEntries.ToString())
        .Replace(ResourceStrings.Get(112807), parentFolderId)
        .Replace(ResourceStrings.Get(112832), publicFolders && publicFolderDomain != null ? PublicFolderMailboxPropertyXml : ResourceStrings.Get(2790));
      // Public folder listings use the content headers, not the per-folder mailbox headers used
      // for item requests.
      ExecuteRequest(ResourceStrings.Get(112865), requestXml, false, publicFolders ? publicFolderContentHeaders : mailboxHeaders, reader => ReadSoapEnvelope(reader, ResourceStrings.Get(314872), responseReader => ReadFindFolderResponseMessage(responseReader, response)));
      if (!response.indexedPagingOffset.HasValue || !response.includesLastItemInRange.HasValue)
      {
        throw new IncompleteResponseException();
      }

      nextOffset = response.indexedPagingOffset.Value;
      includesLastItemInRange = response.includesLastItemInRange.Value;
      return response.resultFolders;
    }

    /// <summary>
    /// Reads the paging attributes from the root folder element and builds one MailboxFolder for
    /// each folder element whose name is one of five accepted types in the types namespace. Each
    /// folder is read up to its own end tag, so its child elements cannot start a new folder.
    /// </summary>
    private void ReadFindFolderResponseMessage(XmlReader reader, FindMailboxFolderStructureExchangeResponse response)
    {
      ProtocolXmlException.ThrowIfResponseCodeIsError(reader);
      while (ReadNextXmlNode(reader))
      {
        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == ResourceStrings.Get(314909) && reader.NamespaceURI == NamespaceMessages)
        {
          response.indexedPagingOffset = StringUtil.ParseNullableInt(reader.GetAttribute(ResourceStrings.Get(314926)));
          // Only the two recognized values set the flag; anything else leaves it null, which the
          // caller treats as an incomplete reply.
          string includesLast = reader.GetAttribute(ResourceStrings.Get(314955));
          if (includesLast == ResourceStrings.Get(2597))
          {
            response.includesLastItemInRange = true;
          }
          else if (includesLast == ResourceStrings.Get(9641))
          {
            response.includesLastItemInRange = false;
          }
        }
        else if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NamespaceTypes)
        {
          string folderType = reader.LocalName;
          if (folderType == ResourceStrings.Get(78161) || folderType == ResourceStrings.Get(314988) || folderType == ResourceStrings.Get(315009) || folderType == ResourceStrings.Get(315030) || folderType == ResourceStrings.Get(315047))
          {
            var folder = new MailboxFolder();
            folder.FolderType = folderType;
            response.resultFolders.Add(folder);
            string contentMailbox = null;
            while (ReadNextXmlNode(reader))
            {
              if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == folderType && reader.NamespaceURI == NamespaceTypes)
              {
                break;
              }

              if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NamespaceTypes)
              {
                string localName = reader.LocalName;
                if (localName == ResourceStrings.Get(315064))
                {
                  folder.Id = reader.GetAttribute(ResourceStrings.Get(315115));
                }
                else if (localName == ResourceStrings.Get(315077))
                {
                  folder.ParentId = reader.GetAttribute(ResourceStrings.Get(315115));
                }
                else if (localName == ResourceStrings.Get(315098))
                {
                  folder.FolderClass = reader.ReadString();
                }
                else if (localName == ResourceStrings.Get(98895))
                {
                  folder.Name = reader.ReadString();
                }
                else if (localName == @"ExtendedProperty")
                {
                  int tag;
                  string value;
                  GetPropertyKeyValue(reader, out tag, out value);
                  if (tag == PidTagReplicaList)
                  {
                    // The first 36 bytes of the replica list are read as ASCII and joined to
                    // publicFolderDomain with a separator, giving the mailbox key for this
                    // folder's content. A list shorter than 36 bytes makes GetString throw.
                    byte[] replicaList = Convert.FromBase64String(value);
                    contentMailbox = Encoding.ASCII.GetString(replicaList, 0, 36);
                    contentMailbox = contentMailbox + ResourceStrings.Get(15874) + publicFolderDomain;
                  }
                }
              }
            }

            // The first mapping seen for a folder id is kept; later listings of the same folder do
            // not replace it.
            if (publicFolders && contentMailbox != null && !folderMailboxes.ContainsKey(folder.Id))
            {
              folderMailboxes.Add(folder.Id, contentMailbox);
            }

            // A folder with no name, or a name of only whitespace, aborts the whole listing.
            if (string.IsNullOrWhiteSpace(folder.Name))
            {
              throw new EwsFolderException(EwsMessages.FolderWithoutDisplayName(folder.Id));
            }
          }
        }
      }
    }

    /// <summary>
    /// Resolves distinguished folder names to ids in one request and returns them in the order the
    /// server sends them. The ids are read only when the response message has one expected
    /// attribute value. Otherwise the list comes back empty and no error is raised.
    /// </summary>
    public List<string> GetFolderIds(params string[] distinguishedFolderIds)
    {
      var requestXml = new StringBuilder(ResourceStrings.Get(112890));
      foreach (string distinguishedFolderId in distinguishedFolderIds)
      {
        requestXml.Append(FolderIdXml(distinguishedFolderId));
      }

      requestXml.Append(ResourceStrings.Get(113011));
      var folderIds = new List<string>();
      ExecuteRequest(ResourceStrings.Get(113052), requestXml.ToString(), false, publicFolders ? publicFolderHierarchyHeaders : mailboxHeaders, reader => ReadSoapEnvelope(reader, ResourceStrings.Get(315120), responseReader =>
      {
        if (responseReader.GetAttribute(ResourceStrings.Get(109896)) == ResourceStrings.Get(109951))
        {
          while (ReadNextXmlNode(responseReader))
          {
            if (responseReader.NodeType == XmlNodeType.Element && responseReader.NamespaceURI == NamespaceTypes && responseReader.LocalName == ResourceStrings.Get(315064))
            {
              folderIds.Add(responseReader.GetAttribute(ResourceStrings.Get(315115)));
            }
          }
        }
      }));
      return folderIds;
    }

    private string GetRootFolderId()
    {
      // Public folder mode asks for the root of the public folder tree; mailbox mode asks for the
      // mailbox root.
      string distinguishedFolderId = publicFolders ? ResourceStrings.Get(113102) : ResourceStrings.Get(113081);
      string folderId = null;
      string requestXml = ResourceStrings.Get(113127)
        .Replace(ResourceStrings.Get(105830), FolderIdXml(distinguishedFolderId))
        .Replace(ResourceStrings.Get(112832), publicFolders && publicFolderDomain != null ? PublicFolderMailboxPropertyXml : ResourceStrings.Get(2790));
      // Uses the hierarchy headers in public folder mode, since the content headers serve only
      // folder listings and folder find or create.
      ExecuteRequest(ResourceStrings.Get(113441), requestXml, false, publicFolders ? publicFolderHierarchyHeaders : mailboxHeaders, reader => ReadSoapEnvelope(reader, ResourceStrings.Get(315120), responseReader =>
      {
        ProtocolXmlException.ThrowIfResponseCodeIsError(responseReader);
        string contentMailbox = null;
        while (ReadNextXmlNode(responseReader))
        {
          if (responseReader.NodeType == XmlNodeType.Element && responseReader.NamespaceURI == NamespaceTypes)
          {
            string localName = responseReader.LocalName;
            if (localName == ResourceStrings.Get(315064))
            {
              folderId = responseReader.GetAttribute(ResourceStrings.Get(315115));
            }
            else if (localName == @"ExtendedProperty")
            {
              int tag;
              string value;
              GetPropertyKeyValue(responseReader, out tag, out value);
              if (tag == PidTagReplicaList)
              {
                byte[] replicaList = Convert.FromBase64String(value);
                contentMailbox = Encoding.ASCII.GetString(replicaList, 0, 36);
                contentMailbox = contentMailbox + ResourceStrings.Get(15874) + publicFolderDomain;
              }
            }
          }
        }

        // Seeds mailboxHeadersCache with the hierarchy headers, so item requests on the root
        // folder use them without calling the resolver.
        if (publicFolders && contentMailbox != null && folderId != null && !folderMailboxes.ContainsKey(folderId))
        {
          folderMailboxes.Add(folderId, contentMailbox);
          mailboxHeadersCache.Add(contentMailbox, publicFolderHierarchyHeaders);
        }
      }));
      return folderId;
    }

    /// <summary>
    /// Looks up a child of parentFolderId by its display name, which is XML-escaped. Returns the
    /// first folder id in the reply, or null when none came back.
    /// </summary>
    public string FindFolder(string parentFolderId, string displayName)
    {
      string folderId = null;
      string requestXml = ResourceStrings.Get(113462)
        .Replace(ResourceStrings.Get(112807), parentFolderId)
        .Replace(ResourceStrings.Get(113988), SecurityElement.Escape(displayName));
      ExecuteRequest(ResourceStrings.Get(114017), requestXml, false, publicFolders ? publicFolderContentHeaders : mailboxHeaders, reader => ReadSoapEnvelope(reader, ResourceStrings.Get(314872), responseReader =>
      {
        folderId = ReadFirstFolderId(responseReader);
      }));
      return folderId;
    }

    /// <summary>
    /// Same request shape as FindFolder with another template. Returns the new folder's id, or null
    /// when the reply has none. An error response code throws from ReadFirstFolderId.
    /// </summary>
    public string CreateFolder(string parentFolderId, string displayName)
    {
      string folderId = null;
      string requestXml = ResourceStrings.Get(114034)
        .Replace(ResourceStrings.Get(112807), parentFolderId)
        .Replace(ResourceStrings.Get(113988), SecurityElement.Escape(displayName));
      ExecuteRequest(ResourceStrings.Get(114304), requestXml, false, publicFolders ? publicFolderContentHeaders : mailboxHeaders, reader => ReadSoapEnvelope(reader, ResourceStrings.Get(315153), responseReader =>
      {
        folderId = ReadFirstFolderId(responseReader);
      }));
      return folderId;
    }

    /// <summary>
    /// Throws on an error response code, then returns the id attribute of the first folder id
    /// element, or null if the body has none.
    /// </summary>
    private static string ReadFirstFolderId(XmlReader reader)
    {
      ProtocolXmlException.ThrowIfResponseCodeIsError(reader);
      while (ReadNextXmlNode(reader))
      {
        if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NamespaceTypes && reader.LocalName == ResourceStrings.Get(315064))
        {
          return reader.GetAttribute(ResourceStrings.Get(315115));
        }
      }

      return null;
    }

    /// <summary>
    /// Returns one page of items. Unlike FindFolders, the caller drives the paging with nextOffset
    /// and includesLastItemInRange. In public folder mode the headers come from the folder's
    /// content mailbox, so only a folder seen in an earlier listing is routed; for any other folder
    /// no extra headers are sent.
    /// </summary>
    public List<MailboxFolderItem> FindItems(string folderId, int offset, int maxEntries, out int nextOffset, out bool includesLastItemInRange)
    {
      Cancellation.ThrowIfCancellationRequested();
      var items = new List<MailboxFolderItem>();
      bool? includesLast = null;
      int? indexedPagingOffset = null;
      string requestXml = FindItemsXml
        .Replace(ResourceStrings.Get(112765), offset.ToString())
        .Replace(ResourceStrings.Get(112778), maxEntries.ToString())
        .Replace(ResourceStrings.Get(112807), folderId);
      ExecuteRequest(ResourceStrings.Get(114321), requestXml, false, publicFolders ? GetPublicFolderMailboxHeaders(folderId) : mailboxHeaders, reader => ReadSoapEnvelope(reader, ResourceStrings.Get(315190), responseReader => ReadFindItemResponseMessage(responseReader, items, ref indexedPagingOffset, ref includesLast)));
      if (!indexedPagingOffset.HasValue || !includesLast.HasValue)
      {
        throw new IncompleteResponseException();
      }

      nextOffset = indexedPagingOffset.Value;
      includesLastItemInRange = includesLast.Value;
      return items;
    }

    /// <summary>
    /// Expects a root folder element in the messages namespace that holds an items container in the
    /// types namespace, with one element per item. The paging attributes come from the root folder
    /// element; each item needs an id and a modification time.
    /// </summary>
    private static void ReadFindItemResponseMessage(XmlReader reader, List<MailboxFolderItem> items, ref int? indexedPagingOffset, ref bool? includesLastItemInRange)
    {
      ProtocolXmlException.ThrowIfResponseCodeIsError(reader);
      while (ReadNextXmlNode(reader))
      {
        if (reader.NodeType != XmlNodeType.Element || reader.LocalName != ResourceStrings.Get(314909) || reader.NamespaceURI != NamespaceMessages)
        {
          continue;
        }

        indexedPagingOffset = StringUtil.ParseNullableInt(reader.GetAttribute(ResourceStrings.Get(314926)));
        string includesLast = reader.GetAttribute(ResourceStrings.Get(314955));
        if (includesLast == ResourceStrings.Get(2597))
        {
          includesLastItemInRange = true;
        }
        else if (includesLast == ResourceStrings.Get(9641))
        {
          includesLastItemInRange = false;
        }

        using (XmlReader rootFolderReader = reader.ReadSubtree())
        {
          // The first read on the subtree reader must land on the same root folder element;
          // anything else is treated as a malformed reply.
          if (!ReadNextXmlNode(rootFolderReader) || rootFolderReader.NodeType != XmlNodeType.Element || rootFolderReader.LocalName != ResourceStrings.Get(314909) || rootFolderReader.NamespaceURI != NamespaceMessages)
          {
            throw new Exception(ResourceStrings.Get(315223));
          }

          while (ReadNextXmlNode(rootFolderReader))
          {
            if (rootFolderReader.NodeType != XmlNodeType.Element || rootFolderReader.LocalName != ResourceStrings.Get(315320) || rootFolderReader.NamespaceURI != NamespaceTypes)
            {
              continue;
            }

            using (XmlReader itemsReader = rootFolderReader.ReadSubtree())
            {
              if (!ReadNextXmlNode(itemsReader) || itemsReader.NodeType != XmlNodeType.Element || itemsReader.LocalName != ResourceStrings.Get(315320) || itemsReader.NamespaceURI != NamespaceTypes)
              {
                throw new Exception(ResourceStrings.Get(315329));
              }

              // Every element directly inside the container counts as an item, whatever its name.
              while (ReadNextXmlNode(itemsReader))
              {
                if (itemsReader.NodeType != XmlNodeType.Element)
                {
                  continue;
                }

                using (XmlReader itemReader = itemsReader.ReadSubtree())
                {
                  string itemId = null;
                  DateTime? lastModificationTime = null;
                  // An item with no read element counts as read. Only the two recognized values
                  // are accepted; any other value throws.
                  bool isRead = true;
                  string itemClass = null;
                  while (ReadNextXmlNode(itemReader))
                  {
                    if (itemReader.NodeType != XmlNodeType.Element)
                    {
                      continue;
                    }

                    string localName = itemReader.LocalName;
                    if (localName == ResourceStrings.Get(315418))
                    {
                      itemClass = itemReader.ReadString();
                    }
                    else if (localName == ResourceStrings.Get(315431))
                    {
                      itemId = itemReader.GetAttribute(ResourceStrings.Get(315115));
                    }
                    else if (localName == ResourceStrings.Get(315440))
                    {
                      string lastModified = StringUtil.Normalize(itemReader.ReadString());
                      // Parsed as UTC. A malformed value makes XmlConvert throw, which ends the
                      // whole page.
                      lastModificationTime = XmlConvert.ToDateTime(lastModified, XmlDateTimeSerializationMode.Utc);
                    }
                    else if (localName == ResourceStrings.Get(315465))
                    {
                      string read = StringUtil.Normalize(itemReader.ReadString());
                      if (read == ResourceStrings.Get(2597))
                      {
                        isRead = true;
                      }
                      else if (read == ResourceStrings.Get(9641))
                      {
                        isRead = false;
                      }
                      else
                      {
                        throw new Exception(ResourceStrings.Get(315474));
                      }
                    }
                  }

                  // The id and modification time are required; the item class may stay null.
                  if (itemId == null)
                  {
                    throw new Exception(ResourceStrings.Get(315519));
                  }

                  if (!lastModificationTime.HasValue)
                  {
                    throw new Exception(ResourceStrings.Get(315560));
                  }

                  items.Add(new MailboxFolderItem(itemId, itemClass, lastModificationTime.Value, isRead));
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Fetches extended properties for several items in one request. folderId is used only to pick
    /// the routing headers in public folder mode. The list follows the reply's item order, and
    /// properties the server leaves out stay at their defaults.
    /// </summary>
    public List<MailboxFolderItemProperties> GetItemProperties(string folderId, string[] itemIds)
    {
      var requestXml = new StringBuilder(GetItemXmlPart1);
      foreach (string itemId in itemIds)
      {
        requestXml.Append(ItemIdXml(itemId));
      }

      requestXml.Append(GetItemXmlPart2);
      var items = new List<MailboxFolderItemProperties>();
      ExecuteRequest(ResourceStrings.Get(114346), requestXml.ToString(), false, publicFolders ? GetPublicFolderMailboxHeaders(folderId) : mailboxHeaders, reader => ReadSoapEnvelope(reader, ResourceStrings.Get(315653), responseReader => ReadGetItemResponseMessage(responseReader, items)));
      return items;
    }

    private static void ReadGetItemResponseMessage(XmlReader reader, List<MailboxFolderItemProperties> items)
    {
      ProtocolXmlException.ThrowIfResponseCodeIsError(reader);
      MailboxFolderItemProperties props = null;
      while (ReadNextXmlNode(reader))
      {
        if (reader.NodeType != XmlNodeType.Element || reader.NamespaceURI != NamespaceTypes)
        {
          continue;
        }

        string localName = reader.LocalName;
        // Each element whose name is one of these seven item types starts a new
        // MailboxFolderItemProperties. Item ids and extended properties attach to the latest one,
        // and any that appear before the first item element are dropped.
        if (localName == ResourceStrings.Get(180866) || localName == ResourceStrings.Get(111357) || localName == ResourceStrings.Get(315686) || localName == ResourceStrings.Get(315707) || localName == ResourceStrings.Get(315728) || localName == ResourceStrings.Get(315749) || localName == ResourceStrings.Get(315778))
        {
          props = new MailboxFolderItemProperties();
          items.Add(props);
        }
        else if (localName == ResourceStrings.Get(315431))
        {
          if (props != null)
          {
            props.ItemId = reader.GetAttribute(ResourceStrings.Get(315115));
          }
        }
        else if (localName == @"ExtendedProperty")
        {
          if (props != null)
          {
            ReadItemInfoResponseMessage(reader, props);
          }
        }
      }
    }

    /// <summary>
    /// Must be called on an ExtendedProperty start tag and reads up to its end tag. Returns true
    /// only when a tag was parsed; the value may still be null. The tag attribute must be at least
    /// three characters and start with a two-character prefix; the rest is parsed as hex. For
    /// example, the prefix plus E06 gives 0x0E06, PidTagMessageDeliveryTime. Any other form leaves
    /// tag at -1.
    /// </summary>
    private static bool GetPropertyKeyValue(XmlReader reader, out int tag, out string value)
    {
      if (reader.NodeType != XmlNodeType.Element || reader.NamespaceURI != NamespaceTypes || reader.LocalName != @"ExtendedProperty")
      {
        throw new InvalidOperationException(ResourceStrings.Get(114396));
      }

      tag = -1;
      value = null;
      while (ReadNextXmlNode(reader))
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.NamespaceURI == NamespaceTypes && reader.LocalName == @"ExtendedProperty")
        {
          // Stops at this property's end tag, so the caller's scan resumes after the property.
          return tag != -1;
        }

        if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NamespaceTypes)
        {
          if (reader.LocalName == ResourceStrings.Get(114445))
          {
            string propertyTag = reader.GetAttribute(ResourceStrings.Get(114470));
            if (propertyTag.Length >= 3 && propertyTag.StartsWith(ResourceStrings.Get(114487), StringComparison.Ordinal))
            {
              tag = int.Parse(propertyTag.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            }
          }
          else if (reader.LocalName == ResourceStrings.Get(114492))
          {
            value = StringUtil.Normalize(reader.ReadString());
          }
        }
      }

      // Reached only when the input ends before the property's end tag.
      return false;
    }

    /// <summary>
    /// Skips a property that has no tag or no value, and ignores tags the switch does not list.
    /// Time values are read as UTC, and FlagStatus must be an integer.
    /// </summary>
    private static void ReadItemInfoResponseMessage(XmlReader reader, MailboxFolderItemProperties props)
    {
      int tag;
      string value;
      if (GetPropertyKeyValue(reader, out tag, out value) && (value != null))
      {
        switch (tag)
        {
          case PidTagEntryId:
            props.EntryID = value;
            break;

          case PidTagSubject:
            props.Subject = value;
            break;

          case PidTagInternetMessageId:
            props.InternetMessageID = value;
            break;

          case PidTagSearchKey:
            props.SearchKey = value;
            break;

          case PidTagLongtermEntryIDFromTable:
            props.LongtermEntryIDFromTable = value;
            break;

          case PidTagSentMailEntryId:
            props.SentMailEntryID = value;
            break;

          case PidTagLastModificationTime:
            props.LastModificationTime = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
            break;

          case PidTagMessageDeliveryTime:
            props.MessageDeliveryTime = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
            break;

          case PidTagClientSubmitTime:
            props.ClientSubmitTime = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
            break;

          case PidTagFlagStatus:
            props.FlagStatus = int.Parse(value);
            break;

          case PidTagTransportMessageHeaders:
            props.TransportMessageHeaders = value;
            break;
        }
      }
    }

    /// <summary>
    /// Writes the base64 content of the first content element into target in 4096-byte chunks,
    /// never holding the whole message in memory. Returns whether such an element was found. This
    /// is the one operation that uses the standard reader.
    /// </summary>
    public bool GetItemMimeContent(string folderId, string itemId, Stream target)
    {
      bool found = false;
      ExecuteRequest(ResourceStrings.Get(114501), ResourceStrings.Get(114522).Replace(ResourceStrings.Get(105830), itemId), true, publicFolders ? GetPublicFolderMailboxHeaders(folderId) : mailboxHeaders, reader => ReadSoapEnvelope(reader, ResourceStrings.Get(315653), responseReader =>
      {
        ProtocolXmlException.ThrowIfResponseCodeIsError(responseReader);
        while (ReadNextXmlNode(responseReader))
        {
          if (responseReader.NodeType == XmlNodeType.Element && responseReader.NamespaceURI == NamespaceTypes && responseReader.LocalName == ResourceStrings.Get(315791))
          {
            byte[] buffer = new byte[4096];
            int count;
            while ((count = responseReader.ReadElementContentAsBase64(buffer, 0, buffer.Length)) > 0)
            {
              target.Write(buffer, 0, count);
            }

            found = true;
            // Leaves only the callback; ReadSoapEnvelope still reads the rest of the envelope.
            return;
          }
        }
      }));
      return found;
    }

    /// <summary>
    /// Builds the request body as bytes so the MIME content is base64-encoded straight into it, not
    /// through a string. folderId is put into the head; the received time, as UTC XML text, goes
    /// into every placeholder of the tail.
    /// </summary>
    public string CreateItem(string folderId, Stream mimeContent, DateTime receivedTime)
    {
      int contentLength = (int)mimeContent.Length;
      // Base64 size is four characters for each three bytes, plus one padded block for any
      // remainder. For example, 10 bytes give 3 * 4 = 12, and the remainder of 1 adds 4, so 16.
      // Added to the head and tail lengths, this is the total size the request body reaches.
      int encodedLength = contentLength / 3 * 4;
      encodedLength += contentLength % 3 != 0 ? 4 : 0;
      byte[] requestStart = Encoding.ASCII.GetBytes(ResourceStrings.Get(114756).Replace(ResourceStrings.Get(105830), folderId));
      byte[] requestEnd = Encoding.ASCII.GetBytes(CreateItemXmlPart2.Replace(ResourceStrings.Get(105830), XmlConvert.ToString(receivedTime, XmlDateTimeSerializationMode.Utc)));
      using (var requestBody = new MSMemoryStream((long)(requestStart.Length + encodedLength + requestEnd.Length)))
      {
        requestBody.Write(requestStart, 0, requestStart.Length);
        // Rewound so a stream the caller has already read is encoded from its start.
        mimeContent.Seek(0L, SeekOrigin.Begin);
        Base64Encoder.Encode(mimeContent, requestBody);
        requestBody.Write(requestEnd, 0, requestEnd.Length);
        string itemId = null;
        ExecuteRequest(ResourceStrings.Get(114950), requestBody, false, publicFolders ? GetPublicFolderMailboxHeaders(folderId) : mailboxHeaders, reader => ReadSoapEnvelope(reader, ResourceStrings.Get(315808), responseReader =>
        {
          ProtocolXmlException.ThrowIfResponseCodeIsError(responseReader);
          while (ReadNextXmlNode(responseReader))
          {
            if (responseReader.NodeType == XmlNodeType.Element && responseReader.NamespaceURI == NamespaceTypes && responseReader.LocalName == ResourceStrings.Get(315431))
            {
              itemId = responseReader.GetAttribute(ResourceStrings.Get(315115));
              return;
            }
          }
        }));
        // Null when the reply carried no item id.
        return itemId;
      }
    }

    /// <summary>
    /// Returns true on success and false only for one response code, which arrives as a
    /// ProtocolXmlException. Any other error propagates, after the usual retries in ExecuteRequest.
    /// </summary>
    public bool DeleteItem(string folderId, string itemId)
    {
      try
      {
        ExecuteRequest(ResourceStrings.Get(114967), ResourceStrings.Get(114984).Replace(ResourceStrings.Get(105830), itemId), false, publicFolders ? GetPublicFolderMailboxHeaders(folderId) : mailboxHeaders, ReadDeleteItemResponse);
        return true;
      }
      catch (ProtocolXmlException exception)
      {
        if (exception.ResponseCode == ResourceStrings.Get(94947))
        {
          return false;
        }

        throw;
      }
    }

    /// <summary>
    /// The delete reply has no payload to read; the body is checked only for an error response
    /// code.
    /// </summary>
    private void ReadDeleteItemResponse(XmlReader reader)
    {
      ReadSoapEnvelope(reader, ResourceStrings.Get(117033), ProtocolXmlException.ThrowIfResponseCodeIsError);
    }

    /// <summary>
    /// Wraps a distinguished folder id in XML. With delegate access in mailbox mode, the escaped
    /// mailbox address is added so the request names that mailbox.
    /// </summary>
    private string FolderIdXml(string folderId)
    {
      if (!publicFolders && mailboxEmailAddress != null && useDelegateAccess)
      {
        return ResourceStrings.Get(115114) + folderId + ResourceStrings.Get(115155) + SecurityElement.Escape(mailboxEmailAddress) + ResourceStrings.Get(115196);
      }

      return ResourceStrings.Get(115114) + folderId + ResourceStrings.Get(115273);
    }

    /// <summary>
    /// Builds the request element for one extended property: the tag is formatted with a format
    /// string from resources, followed by the given property type.
    /// </summary>
    private static string ExtendedPropertyXml(int propertyTag, string propertyType)
    {
      return ResourceStrings.Get(115278) + propertyTag.ToString(ResourceStrings.Get(30248)) + ResourceStrings.Get(115327) + propertyType + ResourceStrings.Get(115273);
    }

    private static string ItemIdXml(string itemId)
    {
      return ResourceStrings.Get(115352) + itemId + ResourceStrings.Get(115273);
    }

    /// <summary>
    /// Collects one folder listing reply. The paging fields stay null until the root folder element
    /// supplies them, and FindFolders checks that both arrived.
    /// </summary>
    private sealed class FindMailboxFolderStructureExchangeResponse
    {
      public int? indexedPagingOffset;
      public bool? includesLastItemInRange;
      public List<EwsInternal.MailboxFolder> resultFolders = new List<EwsInternal.MailboxFolder>();
    }

    /// <summary>
    /// Type of MailboxFolderItemChange.Type; Unknown is the default value.
    /// </summary>
    public enum FolderState
    {
      Unknown = 0,
      Deleted = 1,
      NotDeleted = 2,
      PurgedFromDeletedItems = 3,
    }

    /// <summary>
    /// The parsing in this class fills only Id, ParentId, FolderClass, Name and FolderType; the
    /// other fields keep their defaults until set elsewhere.
    /// </summary>
    public sealed class MailboxFolder
    {
      public string Id;
      public string ParentId;
      public string FolderClass;
      public string Name;
      public string FolderType;
      public MailboxFolder Parent;
      public bool CoversVirtualRootFolder;
      public bool IsPersonalFolderRoot;
      public bool IsMailboxRoot;
    }

    /// <summary>
    /// Read-only summary of one item from a FindItems page; all four values are fixed at
    /// construction.
    /// </summary>
    public sealed class MailboxFolderItem
    {
      private string itemId;
      private string itemClass;
      private DateTime lastModificationTime;
      private bool isRead;

      public MailboxFolderItem(string itemId, string itemClass, DateTime lastModificationTime, bool isRead)
      {
        this.itemId = itemId;
        this.itemClass = itemClass;
        this.lastModificationTime = lastModificationTime;
        this.isRead = isRead;
      }

      public string ItemId
      {
        get
        {
          return itemId;
        }
      }

      public string ItemClass
      {
        get
        {
          return itemClass;
        }
      }

      public DateTime LastModificationTime
      {
        get
        {
          return lastModificationTime;
        }
      }

      public bool IsRead
      {
        get
        {
          return isRead;
        }
      }
    }

    /// <summary>
    /// Filled by ReadGetItemResponseMessage. Only ItemId and the extended-property members are set
    /// there; IsRead and PropertiesException are never set in this class.
    /// </summary>
    public sealed class MailboxFolderItemProperties
    {
      private string itemId;
      private DateTime? lastModificationTime;
      private bool isRead;
      private Exception propertiesException;
      private string entryID;
      private string subject;
      private string internetMessageID;
      private string searchKey;
      private string longtermEntryIDFromTable;
      private string sentMailEntryID;
      private DateTime? messageDeliveryTime;
      private DateTime? clientSubmitTime;
      private int flagStatus;
      private string transportMessageHeaders;

      public string ItemId
      {
        get
        {
          return itemId;
        }

        set
        {
          itemId = value;
        }
      }

      public DateTime? LastModificationTime
      {
        get
        {
          return lastModificationTime;
        }

        set
        {
          lastModificationTime = value;
        }
      }

      public bool IsRead
      {
        get
        {
          return isRead;
        }

        set
        {
          isRead = value;
        }
      }

      public Exception PropertiesException
      {
        get
        {
          return propertiesException;
        }

        set
        {
          propertiesException = value;
        }
      }

      public string EntryID
      {
        get
        {
          return entryID;
        }

        set
        {
          entryID = value;
        }
      }

      public string Subject
      {
        get
        {
          return subject;
        }

        set
        {
          subject = value;
        }
      }

      public string InternetMessageID
      {
        get
        {
          return internetMessageID;
        }

        set
        {
          internetMessageID = value;
        }
      }

      public string SearchKey
      {
        get
        {
          return searchKey;
        }

        set
        {
          searchKey = value;
        }
      }

      public string LongtermEntryIDFromTable
      {
        get
        {
          return longtermEntryIDFromTable;
        }

        set
        {
          longtermEntryIDFromTable = value;
        }
      }

      public string SentMailEntryID
      {
        get
        {
          return sentMailEntryID;
        }

        set
        {
          sentMailEntryID = value;
        }
      }

      public DateTime? MessageDeliveryTime
      {
        get
        {
          return messageDeliveryTime;
        }

        set
        {
          messageDeliveryTime = value;
        }
      }

      public DateTime? ClientSubmitTime
      {
        get
        {
          return clientSubmitTime;
        }

        set
        {
          clientSubmitTime = value;
        }
      }

      public int FlagStatus
      {
        get
        {
          return flagStatus;
        }

        set
        {
          flagStatus = value;
        }
      }

      public string TransportMessageHeaders
      {
        get
        {
          return transportMessageHeaders;
        }

        set
        {
          transportMessageHeaders = value;
        }
      }
    }

    /// <summary>
    /// Every member except Type is nullable or a reference, so a value that was not set stays
    /// distinct from false or a real time.
    /// </summary>
    public sealed class MailboxFolderItemChange
    {
      private FolderState type;
      private string itemId;
      private DateTime? lastModificationTime;
      private bool? isRead;

      public FolderState Type
      {
        get
        {
          return type;
        }

        set
        {
          type = value;
        }
      }

      public string ItemId
      {
        get
        {
          return itemId;
        }

        set
        {
          itemId = value;
        }
      }

      public DateTime? LastModificationTime
      {
        get
        {
          return lastModificationTime;
        }

        set
        {
          lastModificationTime = value;
        }
      }

      public bool? IsRead
      {
        get
        {
          return isRead;
        }

        set
        {
          isRead = value;
        }
      }
    }
  }
}
