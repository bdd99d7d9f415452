/*
 * Wraps a WCF client for a remote retrieve service that returns archived e-mails by document GUID.
 * The constructor calls Reconnect, which builds a net.tcp channel factory and channel from the
 * host and timeout. RetrieveEmailAsStream uses that channel; after any failure it rebuilds both
 * and then rethrows, so the next call starts on a fresh connection. Dispose releases the channel
 * and the factory and is also the first step of Reconnect.
 */
using RalviRio.Common;
using System;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;

namespace RalviRio.Connectors.Mailboxes
{
	/// DatevEMAClient is a disposable instance that provides access to the Retrieve.svc service of DATEV EMA.
	public sealed class DatevEMAClient : IDisposable
	{
		[ServiceContract(Namespace = @"http://retrieve.saperion.com",
			ConfigurationName = @"RetrieveServiceRef.IRetrieve")]
		private interface IRetrieve
		{
			[OperationContract]
			void RetrieveEmail(string DocGuid, bool convertToEML, string path, int docVersion);

			[OperationContract]
			Task RetrieveEmailAsync(string DocGuid, bool convertToEML, string path, int docVersion);

			[OperationContract]
			Stream RetrieveEmailAsStream(string DocGuid, bool convertToEML, int docVersion);

			[OperationContract]
			Task<Stream> RetrieveEmailAsStreamAsync(string DocGuid, bool convertToEML, int docVersion);
		}

		private readonly string host;
		private readonly int timeout;

		private ChannelFactory<IRetrieve> channelFactory;

		private IRetrieve retrieveServiceClient;

		public DatevEMAClient(string host, int timeout)
		{
			this.host = host;
			this.timeout = timeout;

			Reconnect();
		}

		public void Dispose()
		{
			// Each release sits in its own try/catch, so an exception while disposing the channel
			// is only logged and the factory is still released. Both fields end up null, which
			// lets Reconnect call this even on the first build.
			if (retrieveServiceClient is IDisposable)
			{
				try
				{
					(retrieveServiceClient as IDisposable).Dispose();
				}
				catch (Exception x)
				{
					DebugLog.WriteException(nameof(DatevEMAClient), x);
				}
				retrieveServiceClient = null;
			}
			if (channelFactory != null)
			{
				try
				{
					(channelFactory as IDisposable).Dispose();
				}
				catch (Exception x)
				{
					DebugLog.WriteException(nameof(DatevEMAClient), x);
				}
				channelFactory = null;
			}
		}

		// "Test hook" to allow proper access to DATEV EMA in debug builds, returns a stream for the EML with the
		// specified document GUID. If set to a non-null value, this delegate will be used instead of the WCF
		// endoint used for production builds.
		public Func<string, Stream> DebugVirtualRetrieveMethod;

		public Stream RetrieveEmailAsStream(string DocGuid)
		{
			// When set, the delegate replaces the service call, but only in debug builds; in a
			// release build the call throws InvalidOperationException.
			if (DebugVirtualRetrieveMethod != null)
			{
				if (!BuildChecker.IsDebug)
				{
					throw new InvalidOperationException(@"Debug-only functionality in a release build.");
				}
				return DebugVirtualRetrieveMethod(DocGuid);
			}
			if (retrieveServiceClient == null)
			{
				retrieveServiceClient = CreateChannel();
			}
			try
			{
				// Requests the e-mail with convertToEML set to true and docVersion 0. On an
				// exception the connection is rebuilt and the same exception is rethrown.
				return retrieveServiceClient.RetrieveEmailAsStream(DocGuid, true, 0);
			}
			catch (Exception)
			{
				Reconnect();
				throw;
			}
		}

		private void Reconnect()
		{
			Dispose();

			channelFactory = CreateChannelFactory(host, timeout);
			retrieveServiceClient = CreateChannel();
		}

		private static ChannelFactory<IRetrieve> CreateChannelFactory(string host, int timeout)
		{
			var binding = new NetTcpBinding
			{
				TransferMode = TransferMode.Streamed,
				MaxBufferSize = 1073741824,
				MaxReceivedMessageSize = int.MaxValue
			};
			// timeout is in seconds, and one span covers send, receive, open and close; for
			// example, 30 gives 30-second limits. Streamed mode lets the reply be returned as a
			// Stream.
			var timeSpan = TimeSpan.FromSeconds(Convert.ToDouble(timeout));
			binding.SendTimeout = timeSpan;
			binding.ReceiveTimeout = timeSpan;
			binding.OpenTimeout = timeSpan;
			binding.CloseTimeout = timeSpan;
			var endpoint = new EndpointAddress(string.Format(@"net.tcp://{0}:{1}/Retrieve", host, 8005));
			DebugLog.Write(string.Format(@"Creating ChannelFactory with endpoint address '{0}'", endpoint));
			return new ChannelFactory<IRetrieve>(binding, endpoint);
		}

		private IRetrieve CreateChannel()
		{
			DebugLog.Write(@"Trying to create channel");
			return channelFactory.CreateChannel();
		}
	}
}
