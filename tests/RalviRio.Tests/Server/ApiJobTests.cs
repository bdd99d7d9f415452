using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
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
    }
}
