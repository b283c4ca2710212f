using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Stubs.Services;
using Telerik.TestStudio.Shared.Communication.Interfaces;
using Telerik.TestStudio.Shared.Communication.Transports;
using Xunit;

namespace Tests.Communication
{
    public class ExecutionManagerCommunicationLayerTests : IAsyncLifetime
    {
        private readonly ExecutionCoordinatorStandIn _coordinator = new ExecutionCoordinatorStandIn();
        private IExecutionManagerCommunicationLayer _layer;

        public async Task InitializeAsync()
        {
            await _coordinator.StartAsync();
            _layer = Layers.At<IExecutionManagerCommunicationLayer>(_coordinator.Uri);
        }

        public async Task DisposeAsync() => await _coordinator.DisposeAsync();

        private static ProcessManagerReport Report(string name, MachineState state, params int[] ports)
        {
            return new ProcessManagerReport
            {
                MachineDetail = new MachineDetail { MachineName = name },
                HostAddress = new Uri("http://" + name + ":8000/"),
                State = state,
                Processes = ports.Select(port => new ProcessInformation { Name = "agent", Port = port }).ToList()
            };
        }

        [Fact]
        public async Task MachinesAreReportedListedAndRemoved()
        {
            Assert.True(await _layer.ReportProcessManagerToExecutionManager(Report("ready", MachineState.ReadyToExecute)));
            await _layer.ReportProcessManagerToExecutionManager(Report("busy", MachineState.NotReady, 9001, 9002));

            // The names are sorted before comparing, so the order in which the machines come back
            // does not matter.
            Assert.Equal(new[] { "busy", "ready" }, (await _layer.GetAllDronesAsync()).Keys.OrderBy(name => name));
            var available = await _layer.GetAvailableDronesAsync();
            // Only the machine reported as ReadyToExecute is expected among the available ones.
            // The NotReady machine shows up only in the full list.
            Assert.Equal("ready", Assert.Single(available).Key);
            Assert.Equal(new Uri("http://ready:8000/"), available["ready"].HostAddress);

            var busy = await _layer.GetDroneAsync("busy");
            // The running process count is expected to equal the two ports sent in the "busy"
            // report.
            Assert.Equal(2, busy.RunningProcesses);
            Assert.Equal("busy", busy.Details.MachineName);
            Assert.Equal(new[] { 9001, 9002 }, (await _layer.GetProcessesForMachineAsync("busy")).Select(process => process.Port));

            Assert.True(await _layer.ReportProcessManagerShutdown("busy"));
            // A second shutdown report for the same name finds nothing left to remove, so it gives
            // false, and one machine remains.
            Assert.False(await _layer.ReportProcessManagerShutdown("busy"));
            Assert.Single(await _layer.GetAllDronesAsync());
        }

        [Fact]
        public async Task JobsAreQueuedUpdatedAndAborted()
        {
            Assert.False(await _layer.HasJobRunsAsync());
            // QueueJobRun gives a nullable Guid. Value throws if no id came back, which fails the
            // test at this line.
            Guid first = (await _layer.QueueJobRun(new Job { Name = "smoke" })).Value;
            Guid second = (await _layer.QueueJobRun(new Job { Name = "nightly" })).Value;

            Assert.Equal(new[] { "nightly", "smoke" }, (await _layer.GetJobsAsync()).Select(job => job.Name).OrderBy(name => name));
            // The update is matched by Id. It is expected to return the same id and to replace the
            // name that GetJob reads back.
            Assert.Equal(first, await _layer.UpdateJobRun(new Job { Id = first, Name = "smoke 2" }));
            Assert.Equal("smoke 2", (await _layer.GetJob(first)).Name);

            var runs = await _layer.GetJobRunsAsync();
            // GetJobRunsAsync maps each job id to its status, and both newly queued jobs are
            // expected to be Queued.
            Assert.Equal(TestListExecutionStatus.Queued, runs[second]);
            Assert.Equal(2, runs.Count);
            Assert.True(await _layer.HasJobRunsAsync());

            // Aborting the first job cancels it once, so a repeat abort cancels 0.
            // AbortAllJobsAsync then finds only the second job, giving 1, and leaves the queue
            // empty.
            Assert.Equal(1, (await _layer.AbortJobAsync(first)).CancelledJobs);
            Assert.Equal(0, (await _layer.AbortJobAsync(first)).CancelledJobs);
            Assert.Equal(1, (await _layer.AbortAllJobsAsync()).CancelledJobs);
            Assert.Empty(await _layer.GetJobsAsync());
        }

        [Fact]
        public async Task SettingsComeFromTheCoordinator()
        {
            // The storage address is only handed back by the coordinator and never contacted, so a
            // host that does not resolve is enough here.
            _coordinator.StorageServiceUri = new Uri("http://storage.example:8080/");
            _coordinator.Plugins["Mail"] = new Dictionary<string, object> { ["CanSendEmail"] = false };
            _coordinator.Plugins["Reports"] = new Dictionary<string, object> { ["Format"] = "html" };

            Assert.Equal("html", ((IDictionary<string, object>)(await _layer.GetPluginsInfo())["Reports"])["Format"]);
            // With only a plugin reporting CanSendEmail as false, email is not set up. Adding a
            // second plugin that reports true is expected to turn the answer true, so one such
            // plugin is enough even beside a false one.
            Assert.False(await _layer.IsEmailSetUp());
            _coordinator.Plugins["Smtp"] = new Dictionary<string, object> { ["CanSendEmail"] = true };
            Assert.True(await _layer.IsEmailSetUp());

            Assert.False((await _layer.GetLicensingInfo()).IsLicensed);
            Assert.Equal(_coordinator.StorageServiceUri, await _layer.GetStorageServiceUriAsync());
        }
    }
}
