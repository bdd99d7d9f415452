extern alias server;

using System;
using System.Net;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using Xunit;

namespace RalviRio.Tests.Server
{
    /// <summary>
    /// Behind the licence check: a job as the job scheduler starts it when its time comes (JobController → ApiJobWorker,
    /// which calls the management API method its action names and writes the answer as JSON).
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ApiJobTests
    {
        [Fact]
        public void AJobRunsItsApiCallAndSucceeds()
        {
            using (var server = new ServiceBehindLicenceCheck())
            {
                var job = new Job { Name = "server info", Action = "GetServerInfo", Owner = "admin", JobSchedule = new JobSchedule() };
                var controller = new JobController(job, server.Service, false);

                controller.Start();

                Assert.True(controller.WaitForCompletion(60000));
                Assert.True(job.LastResultType == ManagedWorkerResultType.Succeeded, controller.Worker.ApiResult);
                Assert.Contains("\"machineName\"", controller.Worker.ApiResult);
            }
        }

        /// <summary>A job cancelled while its API call returns nothing ends cancelled, as one whose call returns a result.</summary>
        [Fact]
        public void AJobCancelledWhileItsCallReturnsNothingEndsCancelled()
        {
            using (var server = new ServiceBehindLicenceCheck())
            {
                var remoteInfo = new server::RemoteClientInfo(new IPEndPoint(IPAddress.Loopback, 0));
                string userName = "admin";
                MSBinaryString sessionID = ((ServiceHost)server.Service).SessionLogin(remoteInfo, ref userName, "admin", "en-US", "en-US", "RalviRio.Tests",
                    Environment.MachineName, LoginFlags.None, null, out _, out _).Value;
                var worker = new ApiJobWorker(server.Service, sessionID, new Job { Name = "retry", Action = "RetryOpenStores", Owner = "admin", JobSchedule = new JobSchedule() });
                // The worker reports its first progress on its own thread before it calls the API method.
                worker.ProgressChanged += (sender, e) => worker.CancelAsync();

                Assert.Equal(ManagedWorkerResultType.Cancelled, worker.StartAndWait().Type);
            }
        }
    }
}
