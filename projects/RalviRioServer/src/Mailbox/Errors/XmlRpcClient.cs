/*
 * Sends a remote call as an XML document POSTed over HTTP and turns the XML reply into
 * Templates.ErrorData values. The constructor fixes the URL, timeout and server certificate
 * callback, and Credentials and Headers can be set before any Invoke. Invoke writes the method
 * name and parameters into a memory stream and sends it on a connection group unique to this
 * instance. It then hands the reply's value element to the recursive ParseValue, returning the
 * result or throwing XmlRpcFaultException for a fault reply. One cookie container is shared across
 * calls, and Dispose closes the pooled connections of this instance's group.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Xml;
using RalviRio.Core;
using Networking;
using PathUtils;
using Renderers;

namespace Mailbox.Errors
{
    public class XmlRpcClient : IDisposable
    {
        private string _url;
        /// <summary>
        /// Required by the constructor and attached to every request through
        /// HttpRequestHelper.SetCertificateValidation.
        /// </summary>
        private RemoteCertificateValidationCallback _serverCertificateValidationCallback;
        /// <summary>
        /// In milliseconds, as HttpWebRequest expects. Zero leaves the request's default timeouts
        /// unchanged.
        /// </summary>
        private int _timeout;
        private ICredentials _credentials;

        /// <summary>
        /// A new GUID per instance keeps this client's keep-alive connections in a pool of their
        /// own, so Dispose can close exactly those. Null marks the instance as disposed.
        /// </summary>
        private string _connectionGroupName = Guid.NewGuid().ToString();

        /// <summary>
        /// Shared by every request from this instance, so cookies the server sets are sent back on
        /// later calls.
        /// </summary>
        private CookieContainer _cookies =
            new CookieContainer();

        /// <summary>
        /// Copied onto each request in Invoke. HttpWebRequest rejects restricted headers such as
        /// Content-Type when they are set through the Headers indexer.
        /// </summary>
        private NameValueCollection _headers =
            new NameValueCollection();

        public XmlRpcClient(string url, int timeout,
            RemoteCertificateValidationCallback serverCertificateValidationCallback)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            if (serverCertificateValidationCallback == null)
            {
                throw new ArgumentNullException("serverCertificateValidationCallback");
            }

            _url = url;
            _timeout = timeout;
            _serverCertificateValidationCallback = serverCertificateValidationCallback;
        }

        /// <summary>
        /// A second call does nothing, because the group name is cleared after the first close.
        /// </summary>
        public void Dispose()
        {
            if (_connectionGroupName != null)
            {
                // Passing a null proxy selects the service point for a direct connection, which
                // matches request.Proxy = null in Invoke.
                ServicePointManager.FindServicePoint(_url, null).
                    CloseConnectionGroup(_connectionGroupName);
            }
            _connectionGroupName = null;
        }

        public ICredentials Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        /// <summary>
        /// Only the reference is read-only. Callers add or change entries in the returned
        /// collection directly.
        /// </summary>
        public NameValueCollection Headers
        {
            get { return _headers; }
        }

        /// <summary>
        /// Passing no parameters writes an empty parameter list. A null entry still writes its
        /// wrapper element, but with no value element inside it.
        /// </summary>
        public Templates.ErrorData Invoke(string method,
            params Templates.ErrorData[] parameters)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // 要求メッセージボディを構築する
            using (MSMemoryStream body = new MSMemoryStream())
            {
                // The writer is only flushed, never closed, because closing it would also close
                // body, which is still needed for Length and the copy. No XML declaration is
                // written.
                XmlTextWriter writer = new XmlTextWriter(body, System.Text.Encoding.UTF8);
                // Nesting: root, then an element holding the method name, then a list element with
                // one wrapper per parameter.
                writer.WriteStartElement("X3hiR4q2jNVM");
                writer.WriteStartElement("RyiiDLgoiXJy");
                writer.WriteString(method);
                writer.WriteEndElement();
                writer.WriteStartElement("l0gOste73Vv3");
                foreach (Templates.ErrorData parameter in parameters)
                {
                    writer.WriteStartElement("x0dbfd3a21961a18c");
                    if (parameter != null)
                    {
                        writer.WriteStartElement("kjtrJpa1uJJo");
                        // The parameter's own XML is produced by TemplateRenderer.WriteValue
                        // inside the value element.
                        TemplateRenderer.WriteValue(
                            parameter, writer);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                // Flushing pushes the buffered XML into body, so body.Length below counts every
                // byte that will be sent.
                writer.Flush();

                HttpWebRequest request =
                    (HttpWebRequest)WebRequest.Create(_url);
                HttpRequestHelper.SetCertificateValidation(request, _serverCertificateValidationCallback);
                try
                {
                    request.ConnectionGroupName = _connectionGroupName;
                    // No proxy is used; the request goes straight to the URL.
                    request.Proxy = null;
                    if (_timeout != 0)
                    {
                        request.Timeout = _timeout;
                        request.ReadWriteTimeout = _timeout;
                    }
                    request.Method = "POST";
                    request.KeepAlive = true;
                    // Must equal the number of bytes copied to the request stream. It is taken
                    // after the flush for that reason.
                    request.ContentLength = body.Length;
                    request.Accept = "text/xml";
                    request.ContentType = "text/xml";
                    request.CookieContainer = _cookies;
                    request.Credentials = _credentials;
                    foreach (string name in
                        _headers.Keys)
                    {
                        request.Headers[name] =
                            _headers[name];
                    }

                    using (Stream requestStream = request.GetRequestStream())
                    {
                        // 要求メッセージボディを書き込む
                        body.Seek(0, SeekOrigin.Begin);
                        // Writing the XML left body's position at its end. The seek just above
                        // rewinds it so the copy sends the whole document.
                        StreamCopier.Copy(body, requestStream);
                    }

                    WebResponse response;
                    try
                    {
                        response = request.GetResponse();
                    }
                    catch (WebException ex)
                    {
                        // An error response is still parsed when its ContentType is exactly
                        // "text/xml", so a fault reply sent with an HTTP error status reaches the
                        // code below. The comparison is exact: "text/xml; charset=utf-8" fails it,
                        // and the WebException is rethrown, as it is when there is no response at
                        // all.
                        response = ex.Response;
                        if (response == null || response.ContentType != "text/xml")
                        {
                            throw;
                        }
                    }
                    using (response)
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            // 応答メッセージボディを読み込む
                            using (XmlReader reader = XmlReader.Create(responseStream))
                            {
                                XmlDocument document = new XmlDocument();
                                // Malformed XML makes Load throw XmlException before any element
                                // checks run.
                                document.Load(reader);
                                XmlElement root = document.DocumentElement;
                                if (root.Name != "RrrqpGcq8oIT")
                                {
                                    throw new InvalidDataException();
                                }
                                XmlElement element;
                                // The result-shaped child is checked first. It must contain a
                                // param element, which must contain a value element; a missing
                                // level gives InvalidDataException.
                                if ((element = XmlNodeHelper.FindChild(
                                    root, "TwjtwHwCWBhv")) != null)
                                {
                                    XmlElement param = XmlNodeHelper.FindChild(
                                        element, "eQcurJ7CuTzr");
                                    if (param == null)
                                    {
                                        throw new InvalidDataException();
                                    }
                                    XmlElement value = XmlNodeHelper.FindChild(
                                        param, "lgzKWJ1DoQqB");
                                    if (value == null)
                                    {
                                        throw new InvalidDataException();
                                    }
                                    Templates.ErrorData result =
                                        ParseValue(value);
                                    return result;
                                }
                                // Otherwise a fault-shaped child is looked for. Its parsed value
                                // is thrown inside XmlRpcFaultException rather than returned.
                                if ((element = XmlNodeHelper.FindChild(
                                    root, "RmiutZBlo4o1")) != null)
                                {
                                    XmlElement value = XmlNodeHelper.FindChild(
                                        element, "lgzKWJ1DoQqB");
                                    if (value == null)
                                    {
                                        throw new InvalidDataException();
                                    }
                                    throw new XmlRpcFaultException(
                                        ParseValue(value));
                                }
                                // The root has neither of the two expected children.
                                throw new InvalidDataException();
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on every exit path from the request, including the return above and
                    // every throw after the request is created.
                    HttpRequestHelper.Close(request);
                }
            }
        }

        /// <summary>
        /// Chooses a conversion by the name of the value element's first child element and recurses
        /// for nested struct members and array items. With no child element, the value element's
        /// own text is the result.
        /// </summary>
        private static Templates.ErrorData ParseValue(
            XmlElement valueElement)
        {
            XmlElement typeElement = XmlNodeHelper.FirstChildElement(valueElement);
            if (typeElement == null)
            {
                // Text is passed through DelimitedText.Unescape before conversion. The same
                // applies to every text case below.
                return (Templates.ErrorData)DelimitedText.Unescape(valueElement.InnerText);
            }
            string typeName;
            switch ((typeName = typeElement.Name))
            {
                case "xv2zO3H2QKpj":
                case "e9LB5jODvj9c":
                    // Two type names map to int. int.Parse throws FormatException for non-numeric
                    // text and OverflowException for text such as "3000000000", which exceeds
                    // int.MaxValue.
                    return (Templates.ErrorData)int.Parse(DelimitedText.Unescape(typeElement.InnerText));
                case "ySIce9zRQqxe":
                    // The result is true only when the unescaped text equals this one marker
                    // exactly. Any other text gives false.
                    return (Templates.ErrorData)(DelimitedText.Unescape(typeElement.InnerText) == "yZA8ChuKVsRg");
                case "jO4e193ELxb6":
                case "l7IH8URmKLpm":
                case "xxSeNQ3UwDqR":
                case "bsIotYBH5Ug7":
                    // Four type names all return the unescaped text unchanged.
                    return (Templates.ErrorData)DelimitedText.Unescape(typeElement.InnerText);
                case "xzYCnRWVKF03":
                {
                    Templates.XmlRpcStruct members =
                        new Templates.XmlRpcStruct();
                    // Each member element gives a key from its name child. A member without a
                    // value child is stored with a null value.
                    foreach (XmlElement member in typeElement.SelectNodes("wt2kTXbHsYw8"))
                    {
                        string
                            key =
                                DelimitedText.Unescape(XmlNodeHelper.GetChildText(member, "oxQUUsfeDtCO"));
                        Templates.ErrorData memberValue = null;
                        XmlElement memberValueElement =
                            XmlNodeHelper.FindChild(member, "RwLQubIRcXDK");
                        if (memberValueElement != null)
                        {
                            memberValue = ParseValue(memberValueElement);
                        }
                        members[key] = memberValue;
                    }
                    return members;
                }
                case "oZ65czZT1hyQ":
                {
                    XmlElement dataElement =
                        XmlNodeHelper.FindChild(typeElement, "u4fyilFARAMx");
                    // An array-typed value must contain its data element; otherwise
                    // InvalidDataException is thrown.
                    if (dataElement == null)
                    {
                        throw new InvalidDataException();
                    }
                    Templates.XmlRpcArray items = new
                        Templates.XmlRpcArray();
                    foreach (
                        XmlElement itemElement in
                            dataElement.SelectNodes("bTL0ulIscJ3Z"))
                    {
                        Templates.ErrorData item = null;
                        if (itemElement != null)
                        {
                            item = ParseValue(itemElement);
                        }
                        // Items are added in document order, each parsed recursively.
                        items.Add(item);
                    }
                    return items;
                }
            }
            // Reached for any first-child name not matched above.
            throw new System.IO.InvalidDataException();
        }
    }
}
