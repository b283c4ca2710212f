using System;
using System.Threading.Tasks;
using Stubs.Services;
using Telerik.TestStudio.Shared.Communication.Interfaces;
using Xunit;

namespace Tests.Communication
{
    public class ProcessManagerCommunicationLayerTests
    {
        [Fact]
        public async Task ProcessesAreStartedReportedAndKilled()
        {
            await using var coordinator = new ExecutionCoordinatorStandIn();
            await using var processManager = new ProcessManagerStandIn
            {
                RunnerPath = new Uri("file:///opt/runner/run"),
                ProfilerPath = new Uri("file:///opt/runner/profile")
            };
            await coordinator.StartAsync();
            await processManager.StartAsync();
            var layer = Layers.At<IProcessManagerCommunicationLayer>(processManager.Uri);

            Assert.False((await layer.GetStatus()).IsExecutionManagerResponding);
            processManager.ExecutionManagerUri = coordinator.Uri;

            var controller = await layer.StartControllerAsync();
            // The agent is started with the controller's address. It is expected on the manager's
            // host but on a port of its own.
            var agent = await layer.StartAgentAsync(controller.ServiceUri);
            Assert.Equal(processManager.Uri.Host, agent.ServiceUri.Host);
            Assert.NotEqual(controller.ServiceUri.Port, agent.ServiceUri.Port);
            Assert.Equal(processManager.RunnerPath, await layer.GetRemoteRunnerPathAsync());
            Assert.Equal(processManager.ProfilerPath, await layer.GetProfilerPathAsync());

            var status = await layer.GetStatus();
            Assert.Equal(coordinator.Uri, status.ExecutionManagerUri);
            Assert.True(status.IsExecutionManagerResponding);
            // The two processes are the controller and the agent started above.
            Assert.Equal(2, status.ProcessManagerReport.Processes.Count);

            Assert.True(await layer.KillChildProcess(agent.ServiceUri.Port));
            // Killing the same port again gives false because the agent is already gone, which
            // leaves only the controller.
            Assert.False(await layer.KillChildProcess(agent.ServiceUri.Port));
            Assert.Equal("controller", Assert.Single((await layer.GetStatus()).ProcessManagerReport.Processes).Name);
        }
    }
}
