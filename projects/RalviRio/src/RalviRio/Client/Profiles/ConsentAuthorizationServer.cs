/*
 * Runs a loopback HTTP listener for an OAuth redirect and hands the first authorization code or
 * error it sees to the event subscribers. Run captures the caller's synchronization context, finds
 * a free port, builds RedirectUri from it and starts waiting for one request. OnRequest answers
 * every request with a small HTML page, then either waits again or posts exactly one event back to
 * the captured context. Stop closes the listener; the pending wait then ends with an exception and
 * OnRequest returns without raising anything. RedirectUri is null until Run has been called.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RalviRio.Client.Profiles
{
    /// <summary>
    /// The local web server an installed application's OAuth consent redirects to (RFC 8252 loopback redirect): it listens
    /// on a free port of 127.0.0.1 (RedirectUri) and reports the authorization code, or the error, of the first
    /// redirect it receives, on the thread that started it.
    /// </summary>
    internal sealed class ConsentAuthorizationServer
    {
        private HttpListener _listener;
        private SynchronizationContext _context;

        public event EventHandler<EventPayload<string>> ProcessAuthorizationCode;

        public event EventHandler<EventPayload<string>> ProcessError;

        public string RedirectUri { get; private set; }

        public void Run()
        {
            // Without a UI context, the plain SynchronizationContext posts the events to a
            // thread-pool thread instead of the starting thread.
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            // Binding to port 0 lets the operating system pick a free port. The probe is stopped
            // again so that HttpListener can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            RedirectUri = "http://127.0.0.1:" + port + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(RedirectUri);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, _listener);
        }

        public void Stop()
        {
            // The field is cleared before Close so that a second Stop finds null and does nothing.
            HttpListener listener = _listener;
            _listener = null;
            if (listener != null)
            {
                try { listener.Close(); } catch (ObjectDisposedException) { }
            }
        }

        private void OnRequest(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                // EndGetContext throws once Stop has closed the listener, and that is the normal
                // way the callback ends.
                context = listener.EndGetContext(result);
            }
            catch (Exception)
            {
                return; // stopped
            }
            string code = context.Request.QueryString["code"];
            string error = context.Request.QueryString["error"];
            // Only the error text is HTML-encoded into the reply page. The code itself never
            // appears in it.
            byte[] page = Encoding.UTF8.GetBytes("<html><body>" + WebUtility.HtmlEncode(ProductInfo.GetFullAppName(false)) + ": " + (code != null ? "OK" : WebUtility.HtmlEncode(error ?? string.Empty)) + "</body></html>");
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.Close();

            // A request with neither parameter ends nothing: it still gets the page, and the
            // listener is re-armed. If re-arming fails because Stop ran in the meantime, the
            // failure is swallowed.
            if (code == null && error == null)
            {
                try { listener.BeginGetContext(OnRequest, listener); } catch (Exception) { }
                return;
            }
            // The event is raised through the context captured in Run. A code takes precedence
            // when a request carries both parameters.
            _context.Post(_ =>
            {
                if (code != null)
                    ProcessAuthorizationCode?.Invoke(this, new EventPayload<string>(code));
                else
                    ProcessError?.Invoke(this, new EventPayload<string>(error));
            }, null);
        }
    }
}
