/*
 * Wraps a WCF net.tcp client for a Saperion retrieve service and returns e-mail documents as
 * streams. The constructor stores the host and timeout, then builds a ChannelFactory and one
 * channel through ReInitialize. GetMailStream reuses that channel for each call. When a call
 * fails, the factory and channel are torn down and rebuilt before the exception is passed on, so
 * the next call starts on a fresh channel. Dispose releases the channel and then the factory, and
 * it is also the first step of every rebuild. A settable delegate can replace the service call,
 * but only inside a unit-test context.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using System.ServiceModel.Channels;

namespace RalviRio.Connectors.DatevDms
{
    internal sealed class SaperionRetrieveClient: IDisposable
    {
        #region IRetrieve Channel

        /// <summary>
        /// Contract used to generate the channel proxy; Namespace fixes the SOAP contract namespace
        /// used in the messages exchanged with the service.
        /// </summary>
        [ServiceContractAttribute(Namespace = "http://retrieve.saperion.com", ConfigurationName = "RetrieveServiceRef.IRetrieve")]
        private interface IRetrieve
        {
            [OperationContractAttribute]
            void RetrieveEmail(string DocGuid, bool convertToEML, string path, int docVersion);

            [OperationContractAttribute]
            Task RetrieveEmailAsync(string DocGuid, bool convertToEML, string path, int docVersion);

            [OperationContractAttribute]
            Stream RetrieveEmailAsStream(string DocGuid, bool convertToEML, int docVersion);

            [OperationContractAttribute]
            Task<Stream> RetrieveEmailAsStreamAsync(string DocGuid, bool convertToEML, int docVersion);
        }

        #endregion

        #region Constructors

        public SaperionRetrieveClient(string host, int timeout)
        {
            this.host = host;
            this.timeout = timeout;
            ReInitialize();
        }
        #endregion

        #region Private Fields

        private const int DefaultPort = 8005;

        private readonly string host;
        private readonly int timeout;

        private ChannelFactory<IRetrieve> factory;
        private IRetrieve channel;

        #endregion

        #region Public Methods

        public void Dispose()
        {
            // The channel and the factory are each disposed in their own try block, so a failure
            // on the channel is logged and the factory is still released. Both fields are set to
            // null so ReInitialize can rebuild them; when the constructor calls this, both are
            // still null and nothing happens.
            var channel1 = channel as IDisposable;
            if (channel1 != null)
            {
                try
                {
                    channel1.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Exception("Could not dispose channel for DATEV EMA service.", ex);
                }
                channel = null;
            }
            var factory1 = factory as IDisposable;
            if (factory1 != null)
            {
                try
                {
                    factory1.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Exception("Could not dispose channel factory for DATEV EMA service.", ex);
                }
                factory = null;
            }
        }

        /// <summary>
        /// Test hook: when set, GetMailStream returns its result instead of calling the service,
        /// and throws InvalidOperationException outside a unit-test context.
        /// </summary>
        public Func<string, Stream> GetMailStreamFunc;

        public Stream GetMailStream(string id)
        {
            if (GetMailStreamFunc != null)
            {
                if (!AppEnvironment.__UnitTestContext)
                    throw new InvalidOperationException("Custom function must not be used outside of unit tests!");
                return GetMailStreamFunc(id);
            }
            else
            {
                if (channel == null)
                    channel = GetChannel();
                try
                {
                    // convertToEML is true, so the message is requested converted to EML;
                    // docVersion is passed as 0.
                    return channel.RetrieveEmailAsStream(id, true, 0);
                }
                catch (Exception)
                {
                    // Any failure rebuilds the factory and channel so a faulted channel is not
                    // reused; the bare throw keeps the original exception and stack trace.
                    ReInitialize();
                    throw;
                }
            }
        }
        #endregion

        #region Private Methods

        private void ReInitialize()
        {
            Dispose();
            factory = InitializeFactory(host, timeout);
            channel = GetChannel();
        }

        private static ChannelFactory<IRetrieve> InitializeFactory(string host, int timeout)
        {
            // Streamed transfer lets large messages arrive without the whole body being buffered;
            // MaxReceivedMessageSize is int.MaxValue bytes and MaxBufferSize is 2^30 bytes.
            var binding = new NetTcpBinding() { TransferMode = TransferMode.Streamed, MaxBufferSize = 1073741824, MaxReceivedMessageSize = 2147483647 };
            // timeout is in seconds and applies equally to send, receive, open and close; for
            // example, 120 gives each a two-minute limit.
            var timeoutTimeSpan = TimeSpan.FromSeconds(Convert.ToDouble(timeout));
            binding.SendTimeout = timeoutTimeSpan;
            binding.ReceiveTimeout = timeoutTimeSpan;
            binding.OpenTimeout = timeoutTimeSpan;
            binding.CloseTimeout = timeoutTimeSpan;
            var address = new EndpointAddress($"net.tcp://{host}:{DefaultPort}/Saperion/MCSRetrieveService");
            Logger.Info($"Creating tcp.net ChannelFactory for IRetrieve endpoint {address} ");
            return new ChannelFactory<IRetrieve>(binding, address);
        }
        private IRetrieve GetChannel()
        {
            Logger.Info("Creating tcp.net Channel for IRetrieve.");
            return factory.CreateChannel();
        }
        #endregion
    }
}
