/*
 * Retrieves archived e-mail messages as streams from a remote retrieve service over a WCF net.tcp
 * channel. The constructor stores host and timeout and calls ReInitialize, which disposes any
 * existing channel and factory, builds a new streamed factory, and opens a channel from it.
 * GetMailStream either hands the id to a test hook, which is allowed only while the unit-test flag
 * is set, or calls RetrieveEmailAsStream on the channel. When that call fails, the factory and
 * channel are rebuilt before the exception is rethrown, so the next call starts on a fresh
 * connection. Dispose clears both fields.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;

/// <summary>Piping connection to DATEV EMA service for retrieving archived E-Mail messages via tcp.net.</summary>
internal sealed class DatevEmaRetrieveClient : IDisposable
{
    /// <summary>
    /// Fixed port that InitializeFactory combines with the host to build the endpoint address; it
    /// cannot be configured.
    /// </summary>
    private const int DefaultPort = 8005;

    #region Fields

    /// <summary>Host or IP address of DATEV EMA server</summary>
    private readonly string host;

    /// <summary>Timeout in seconds</summary>
    private readonly int timeout;

    /// <summary>tcp.net connection factory</summary>
    private ChannelFactory< IRetrieve > factory;

    /// <summary>tcp.net channel wrapper</summary>
    private IRetrieve channel;

    /// <summary>
    ///     Function that is used to return mail streams instead of using the real tcp.net connection.
    ///     This option is intended for mocking the connection in unit tests.
    ///     Must not be used in production code.
    /// </summary>
    public Func< string, Stream > GetMailStreamFunc;

    #endregion

    #region Constructors

    public DatevEmaRetrieveClient( string host, int timeout )
    {
        this.host = host;

        this.timeout = timeout;

        // At construction both fields are still null, so the Dispose inside ReInitialize has
        // nothing to release.
        ReInitialize();
    }

    #endregion

    #region IDisposable members

    public void Dispose()
    {
        // The cast yields null for a channel that is not disposable, and such a channel is then
        // left in the field.
        IDisposable channelDisposable = channel as IDisposable;

        if( channelDisposable != null )
        {
            try
            {
                // Failures are logged and swallowed so the factory below is still released and
                // ReInitialize can go on to build new objects.
                channelDisposable.Dispose();
            }
            catch( Exception ex )
            {
                Logger.Exception( "Could not dispose channel for DATEV EMA service.", ex );
            }

            // Clearing the field makes a second Dispose skip this block.
            channel = null;
        }

        IDisposable df = factory;

        if( df != null )
        {
            try
            {
                df.Dispose();
            }
            catch( Exception ex )
            {
                Logger.Exception( "Could not dispose channel factory for DATEV EMA service.", ex );
            }

            // Cleared so repeated Dispose calls do nothing.
            factory = null;
        }
    }

    #endregion

    #region Public methods

    public Stream GetMailStream( string id )
    {
        if( GetMailStreamFunc != null )
        {
            // The hook is rejected unless the unit-test flag is set, so assigning it outside tests
            // turns every call into an exception.
            if( !TestContext.__UnitTestContext )
            {
                throw new InvalidOperationException( "Custom function must not be used outside of unit tests!" );
            }

            return GetMailStreamFunc( id );
        }

        // A missing channel is created here from the current factory before use.
        if( channel == null )
        {
            channel = GetChannel();
        }

        try
        {
            // Always asks for EML conversion and passes docVersion 0.
            return channel.RetrieveEmailAsStream( id, convertToEML: true, docVersion: 0 );
        }
        catch( Exception )
        {
            // The channel may be unusable after a failure, so factory and channel are replaced;
            // the bare throw keeps the original exception and stack trace.
            ReInitialize();
            throw;
        }
    }

    #endregion

    #region Private methods

    private void ReInitialize()
    {
        Dispose();

        factory = InitializeFactory( host, timeout );

        channel = GetChannel();
    }

    private static ChannelFactory< IRetrieve > InitializeFactory( string host, int timeout )
    {
        // Streamed transfer avoids holding the whole message in memory; MaxBufferSize is
        // 1073741824 bytes (1 GiB) and MaxReceivedMessageSize is int.MaxValue.
        var tcp = new NetTcpBinding
        {
            TransferMode = TransferMode.Streamed,
            MaxBufferSize = 1073741824,
            MaxReceivedMessageSize = 2147483647
        };

        // One value covers all four timeouts, e.g. timeout 30 gives 00:00:30 for send, receive,
        // open and close.
        var timeSpan = TimeSpan.FromSeconds( Convert.ToDouble( timeout ) );
        tcp.SendTimeout = timeSpan;
        tcp.ReceiveTimeout = timeSpan;
        tcp.OpenTimeout = timeSpan;
        tcp.CloseTimeout = timeSpan;

        var address = new EndpointAddress( $"net.tcp://{host}:{DefaultPort}/Saperion/MCSRetrieveService" );

        Logger.Info( $"Creating tcp.net ChannelFactory for IRetrieve endpoint {address} " );

        var factory = new ChannelFactory< IRetrieve >( tcp, address );

        return factory;
    }

    private IRetrieve GetChannel()
    {
        Logger.Info( "Creating tcp.net Channel for IRetrieve." );
        // Needs a non-null factory, so it must run after InitializeFactory.
        return factory.CreateChannel();
    }

    #endregion

    /// <summary>
    /// Only RetrieveEmailAsStream is called from this class.
    /// </summary>
    [ServiceContract( Namespace = "http://retrieve.saperion.com", ConfigurationName = "RetrieveServiceRef.IRetrieve" )]
    private interface IRetrieve
    {
        [OperationContract]
        void RetrieveEmail( string DocGuid, bool convertToEML, string path, int docVersion );

        [OperationContract]
        Task RetrieveEmailAsync( string DocGuid, bool convertToEML, string path, int docVersion );

        [OperationContract]
        Stream RetrieveEmailAsStream( string DocGuid, bool convertToEML, int docVersion );

        [OperationContract]
        Task< Stream > RetrieveEmailAsStreamAsync( string DocGuid, bool convertToEML, int docVersion );
    }
}
