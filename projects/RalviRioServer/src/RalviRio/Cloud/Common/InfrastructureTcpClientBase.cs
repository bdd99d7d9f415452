/*
 * Keeps a pool of connection states to one server and sends each request over a reused idle state
 * when one exists. A dispatch takes a state out of the lock-guarded queue, runs one transaction on
 * it and puts it back, so a state serves only one request at a time. The pool therefore grows to
 * the highest number of dispatches running at once. The time of the latest dispatch is kept as
 * atomic ticks so that other threads can read LastDispatchUtc.
 */
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Logging;
using RalviRio.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace RalviRio.Cloud.Common
{
    public abstract class InfrastructureTcpClientBase
    {
        private InfrastructureConnectionType connectionType;
        private byte[] requestSignature;
        private byte[] responseSignature;

        private InfrastructureServerAddress serverAddress;
        private X509Certificate2 clientCertificate;
        private InfrastructureServerCertificateAcceptor serverCertificateAcceptor;

        /// <summary>
        /// idleQueue is only read or changed while idleSyncObject is locked.
        /// </summary>
        private Queue<InfrastructureClientState> idleQueue;
        private object idleSyncObject;

        /// <summary>
        /// The value is stored as a long and accessed through Interlocked, so reads and writes stay
        /// atomic even in a 32-bit process.
        /// </summary>
        private long lastDispatchTicks;

        protected InfrastructureTcpClientBase(InfrastructureServerAddress hostAndPort, X509Certificate2 clientCertificate, InfrastructureServerCertificateAcceptor acceptServerCertificate, InfrastructureConnectionType connectionType, byte[] requestSignature, byte[] responseSignature, string clientName)
        {
            this.serverAddress = hostAndPort;
            this.clientCertificate = clientCertificate;
            this.serverCertificateAcceptor = acceptServerCertificate;

            this.idleQueue = new Queue<InfrastructureClientState>();
            this.idleSyncObject = new object();

            this.connectionType = connectionType;
            this.requestSignature = requestSignature;
            this.responseSignature = responseSignature;

            Interlocked.Exchange(ref this.lastDispatchTicks, DateTime.UtcNow.Ticks);

            // The DNS lookup is used only for a log line. Its failure is caught and logged, so
            // construction still succeeds, and the resolved addresses are not kept.
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(hostAndPort.Host);
                string hosts = string.Join(az.ctz.Get(5695), hostEntry.AddressList.Select((o) => { return o.ToString(); }).ToArray());
                DebugLog.hbj(string.Format(az.ctz.Get(293941), clientName, hostAndPort, hosts));
            }
            catch (Exception ex)
            {
                DebugLog.hbn(az.ctz.Get(293998), ex, az.ctz.Get(294035), 61);
            }
        }
        
        /// <summary>
        /// Returns null when the queue is empty, and the caller then creates a new state.
        /// </summary>
        private InfrastructureClientState DequeueIdleState()
        {
            lock (this.idleSyncObject)
            {
                if (this.idleQueue.Count > 0)
                {
                    return this.idleQueue.Dequeue();
                }
            }

            return null;
        }

        /// <summary>
        /// Disposes only the states waiting in the queue. A state in use by a running dispatch is
        /// outside the queue and is put back in when that dispatch ends.
        /// </summary>
        public void DisposeIdleStates()
        {
            lock (this.idleSyncObject)
            {
                while (this.idleQueue.Count > 0)
                {
                    DisposeState(this.idleQueue.Dequeue());
                }
            }
        }

        public DateTime LastDispatchUtc
        {
            get { return new DateTime(Interlocked.Read(ref lastDispatchTicks), DateTimeKind.Utc); }
        }

        private InfrastructureClientState CreateState()
        {
            return InfrastructureClientState.Create(this.serverAddress, this.clientCertificate, this.serverCertificateAcceptor, this.connectionType, this.requestSignature, this.responseSignature);
        }

        private void EnqueueIdleState(InfrastructureClientState state)
        {
            lock (this.idleSyncObject)
            {
                this.idleQueue.Enqueue(state);
            }
        }

        private void DisposeState(InfrastructureClientState state)
        {
            Disposer.Dispose(state);
        }

        /// <summary>
        /// Only one idle state is tried. If it throws or returns null, it is disposed and a new
        /// state is created. funcArguments must be seekable, because it is rewound before each
        /// attempt so the retry sends the full arguments.
        /// </summary>
        protected System.IO.Stream DispatchRequestAndCreateResponseBodyStream(string func, System.IO.Stream funcArguments)
        {
            // Stamped when the dispatch starts, so a dispatch that fails still counts.
            Interlocked.Exchange(ref this.lastDispatchTicks, DateTime.UtcNow.Ticks);
            System.IO.Stream resultBody = null;

            var existingState = DequeueIdleState();
            if (existingState != null)
            {
                try
                {
                    funcArguments.Seek(0, System.IO.SeekOrigin.Begin);
                    resultBody = existingState.TransactFuncAndCreateResultBodyStream(func, funcArguments);
                }
                catch
                {
                    // Ignore exceptions on idle state, try new state
                }

                // A null body is treated the same as an exception: the state is thrown away
                // instead of being reused.
                if (resultBody != null)
                {
                    EnqueueIdleState(existingState);
                    return resultBody;
                }
                else
                {
                    DisposeState(existingState);
                    existingState = null;
                }
            }

            var newState = CreateState();

            // A failure on a new state is not retried. The state is disposed and the exception
            // reaches the caller.
            try
            {
                funcArguments.Seek(0, System.IO.SeekOrigin.Begin);
                resultBody = newState.TransactFuncAndCreateResultBodyStream(func, funcArguments);
            }
            catch
            {
                DisposeState(newState);
                newState = null;
                throw;
            }

            // The state goes back into the queue as soon as the transaction returns its body
            // stream.
            EnqueueIdleState(newState);

            return resultBody;
        }
    }
}
