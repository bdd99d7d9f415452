/*
 * Builds a SessionContext whose calls are routed into an in-process ServiceHost session. Create
 * wraps ServiceDispatch in an ApiServiceAdapter, so each method call on the returned context
 * arrives as a method name plus a request stream. The call is run through
 * CultureHelper.ThreadPoolInvoke and SessionInvoke for the stored endpoint and session, and the
 * rewound response stream is returned.
 */
using RalviRio;
using RalviRio.Common.Interfaces;
using RalviRio.Core;

internal sealed class ServiceDispatcher
{
    private ServiceHost _serviceInProc;
    private RemoteClientInfo _remoteInfo;
    private MSBinaryString _sessionID;

    private ServiceDispatcher(ServiceHost serviceInProc, RemoteClientInfo remoteInfo, MSBinaryString sessionID)
    {
        if (serviceInProc == null)
        {
            throw new System.ArgumentNullException(nameof(serviceInProc));
        }

        if (remoteInfo == null)
        {
            throw new System.ArgumentNullException(nameof(remoteInfo));
        }

        _serviceInProc = serviceInProc;
        _remoteInfo = remoteInfo;
        _sessionID = sessionID;
    }

    public static SessionContext Create(ServiceHost serviceInProc, RemoteClientInfo remoteInfo, MSBinaryString sessionID)
    {
        // The dispatcher instance is held only by the delegate, so its endpoint and session stay
        // fixed for the context's lifetime.
        return new ApiServiceAdapter(new ApiServiceAdapter.DispatchHandler(new ServiceDispatcher(serviceInProc, remoteInfo, sessionID).ServiceDispatch));
    }

    private System.IO.Stream ServiceDispatch(string method, System.IO.Stream requestStream)
    {
        MSMemoryStream responseStream = new MSMemoryStream();

        try
        {
            CultureHelper.ThreadPoolInvoke(
                () => _serviceInProc.SessionInvoke(
                    _remoteInfo,
                    _sessionID,
                    (SessionContext impl) =>
                    {
                        requestStream.Seek(0, System.IO.SeekOrigin.Begin);
                        ApiDispatcher.Invoke(impl, method, new System.IO.BinaryReader(requestStream), new System.IO.BinaryWriter(responseStream));
                    }
                )
            );

            // Rewound after the session call, so the caller reads the response from its start.
            responseStream.Seek(0, System.IO.SeekOrigin.Begin);

            return responseStream;
        }
        catch
        {
            // A failed dispatch disposes the response stream before rethrowing, so no partial
            // response escapes.
            DisposeHelper.DisposeAndNull(ref responseStream);
            throw;
        }
    }
}
