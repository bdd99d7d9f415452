/*
 * Collects the settings a SOCKS server reads. The constructor takes the one required value, the
 * listening endpoint, and fills in defaults: a log holder with no user writer and a 60-second
 * request timeout. All other settings are plain properties that stay false or null until the
 * caller assigns them. LogWriter stores nothing itself; it passes reads and writes through to the
 * holder made in the constructor.
 */
using System;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Rebex.Security.Certificates;

namespace Rebex.Net.Socks {
  /// <summary>
  /// Provides configuration values for SOCKS server.
  /// </summary>
  internal class SocksServerOptions {
    /// <summary>
    /// Create a new instance of <see cref="SocksServerOptions"/> with minimal required parameters and default values for the rest.
    /// </summary>
    /// <param name="clientListeningEndPoint">Client listening end point</param>
    public SocksServerOptions(IPEndPoint clientListeningEndPoint) {
      // The endpoint is the only required argument. Rejecting null here, together with the private
      // setter, keeps ClientListeningEndPoint non-null after construction.
      if (clientListeningEndPoint == null)
        throw new ArgumentNullException(nameof(clientListeningEndPoint));
      ClientListeningEndPoint = clientListeningEndPoint;
      // The holder is made before any LogWriter access can happen, so the getter and setter never
      // see a null holder. Until a writer is assigned, LogWriter returns null.
      LogWriterHolder = new LogWriterHolder(typeof (SocksServer), logWriter: null);
      // Without this line the timeout would be TimeSpan.Zero.
      Timeout = TimeSpan.FromSeconds(60);
    }

    /// <summary>
    /// Enables forwarding of SOCKS5 clients' BIND commands
    /// </summary>
    public bool BindEnabled { get; set; }

    /// <summary>
    /// Gets the ClientListeningEndPoint on which the server listen to accept SOCKS client connections.
    /// </summary>
    public IPEndPoint ClientListeningEndPoint { get; private set; }

    /// <summary>
    /// Gets or sets the connection factory for creating custom connections between SOCKS server and its target server.
    /// </summary>
    public SocksConnectionFactory ConnectionFactory { get; set; }

    /// <summary>
    /// Gets or sets the connection factory for creating custom connections for client-host accepting socket (used in Bind command)
    /// between SOCKS server and a SOCKS client.
    /// </summary>
    public SocksBindConnectionFactory BindConnectionFactory { get; set; }

    /// <summary>
    /// Gets or sets the callback used by a <see cref="SocksServer"/> to process errors.
    /// </summary>
    public SocksProcessErrorCallback ProcessErrorCallback { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="ILogWriter"/> used for logging.
    /// </summary>
    public ILogWriter LogWriter {
      // Reads the holder's user writer, so this getter returns exactly the value the setter last
      // stored there.
      get { return LogWriterHolder.UserLogWriter; }
      set { LogWriterHolder.UserLogWriter = value; }
    }

    /// <summary>
    /// Set only in the constructor, so the holder stays the same object for the life of the
    /// options.
    /// </summary>
    internal LogWriterHolder LogWriterHolder { get; private set; }

    /// <summary>
    /// Gets or sets the <see cref="UserNamePasswordValidator"/> used
    /// for validation of client with SOCKS authentication username/password.
    /// </summary>
    public UserNamePasswordValidator UserNamePasswordValidator { get; set; }

    /// <summary>
    /// Gets or sets the amount of time to wait for the SOCKS client to send a SOCKS request.
    /// </summary>
    /// <remarks>
    /// Defaults to 60 seconds.
    /// </remarks>
    public TimeSpan Timeout { get; set; }
  }
}
