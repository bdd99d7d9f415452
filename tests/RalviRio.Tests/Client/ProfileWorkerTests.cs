/*
 * Drives ProfileWorker through a minimal subclass whose DoWork runs a delegate the test supplies,
 * and reads the result type StartAndWait reports. The first test maps each way the work can end to
 * its result, including warnings and errors posted to MessageList2.Current during the run. The
 * second checks that the worker can run again after its Completed handler throws.
 */
using System;
using RalviRio.Common.Interfaces;
using RalviRio.Common.WorkerFramework;
using Xunit;
using UserMessageList = global::MessageList2;

namespace RalviRio.Tests.Client
{
    /// <summary>A profile run's result follows how its work ended: messages downgrade success, a cancellation is Cancelled,
    /// a silent cancellation counts as finished, any other exception is Failed.</summary>
    public class ProfileWorkerTests
    {
        /// <summary>
        /// Smallest concrete ProfileWorker: the work is injected, so no case needs a subclass of
        /// its own.
        /// </summary>
        private sealed class Worker : ProfileWorker
        {
            private readonly Action _work;

            public Worker(Action work)
            {
                _work = work;
            }

            protected override void DoWork()
            {
                _work();
            }
        }

        /// <summary>
        /// Each case runs on a new worker that is disposed once StartAndWait has returned its
        /// result.
        /// </summary>
        private static ManagedWorkerResultType Run(Action work)
        {
            using (var worker = new Worker(work))
            {
                return worker.StartAndWait().Type;
            }
        }

        [Fact]
        public void TheResultFollowsHowTheWorkEnded()
        {
            Assert.Equal(ManagedWorkerResultType.Succeeded, Run(() => { }));
            // A warning alone turns Succeeded into CompletedWithWarnings; with an error beside it
            // the result is CompletedWithErrors, so the error outweighs the warning.
            Assert.Equal(ManagedWorkerResultType.CompletedWithWarnings, Run(() => UserMessageList.Current.Warning("insecure connection", false)));
            Assert.Equal(ManagedWorkerResultType.CompletedWithErrors, Run(() =>
            {
                UserMessageList.Current.Warning("insecure connection", false);
                UserMessageList.Current.Error("folder not readable", false);
            }));
            // Each exception type has its own result; the silent cancellation reports Succeeded,
            // as if the work had finished.
            Assert.Equal(ManagedWorkerResultType.Cancelled, Run(() => throw new ServerCancelledException()));
            Assert.Equal(ManagedWorkerResultType.Disconnected, Run(() => throw new ServerDisconnectedException()));
            Assert.Equal(ManagedWorkerResultType.Succeeded, Run(() => throw new SilentServerCancelledException()));
            Assert.Equal(ManagedWorkerResultType.Failed, Run(() => throw new InvalidOperationException("mailbox gone")));
        }

        /// <summary>A Completed handler that throws on the worker thread leaves the worker free for the next run.</summary>
        [Fact]
        public void AThrowingCompletedHandlerLeavesTheWorkerFree()
        {
            int runs = 0;
            using (var worker = new Worker(() => runs++))
            {
                worker.Completed += (sender, e) => throw new InvalidOperationException("handler failed");
                worker.StartAndWait();
                // The second run reaching DoWork (runs ends at 2) shows the first run's throwing
                // handler did not leave the worker busy.
                worker.StartAndWait();
                Assert.Equal(2, runs);
                Assert.False(worker.IsBusy);
            }
        }
    }
}
