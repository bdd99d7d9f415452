/*
 * Serves remote calls by passing each method name and request stream to RemoteProtocol.Dispatch
 * against the current Session, writing into a new response stream returned to the RpcHandlerBase
 * caller. The work runs inside ThreadFactory.Run, bracketed by Session.BeginRequest and
 * EndRequest.
 */
using System;
using RalviRio.Core;

namespace RemoteDispatch {
    public class RequestDispatcher : RpcHandlerBase {
        /// <summary>
        /// Dispatch reads this without a null check, so it must be assigned before the first
        /// request; volatile so an assignment made on another thread is seen when dispatching.
        /// </summary>
        public volatile RemoteBackup.BackupSource Session;

        // IDisposable Members /////////////////////////////////////////////////

        public override void     Dispose() {
        }
        
        // RpcHandlerBase //////////////////////////////////////////////////////

        protected override MSMemoryStream Dispatch(string method, MSMemoryStream requestStream) {
            MSMemoryStream responseStream = new MSMemoryStream();

            try {
                PathUtils.ThreadFactory.Run(new PathUtils.ThreadFactory.DeferredAction(() => {
                    Session.BeginRequest(MSBinaryString.Empty);
                    try {
                        // Rewound so the protocol reads from the first byte, wherever the
                        // request's writer left the position.
                        requestStream.Seek(0, System.IO.SeekOrigin.Begin);
                        RemoteBackup.RemoteProtocol.Dispatch(Session, method, new System.IO.BinaryReader(requestStream), new System.IO.BinaryWriter(responseStream));

                        // Rewound after writing so the caller reads the response from its start.
                        responseStream.Seek(0, System.IO.SeekOrigin.Begin);
                    }
                    finally {
                        // Runs in the finally so a failing protocol call still ends the request it
                        // began.
                        Session.EndRequest();
                    }
                }));

                return responseStream;
            }
            catch {
                // If running the action throws, the response stream is disposed before rethrowing,
                // so only a successful call hands a stream back.
                PathUtils.DisposeHelper.DisposeAndClear(ref responseStream);

                throw;
            }
        }

        // Access rights ///////////////////////////////////////////////////////

        public override RalviRio.AccessRights UserEffectiveRights {
            get {
                // Every caller gets full rights; this handler makes no per-user check.
                return RalviRio.AccessRights.All;
            }
        }
    }
}
