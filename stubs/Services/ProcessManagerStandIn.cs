// Stand-in for the process manager that runs on each test machine and starts the processes that
// run tests. It starts nothing: it records each process it is asked for under a new port.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Telerik.TestStudio.Shared.Communication.Transports;

namespace Stubs.Services
{
    public class ProcessManagerStandIn : StandInService
    {
        private readonly ConcurrentDictionary<int, ProcessInformation> _processes = new ConcurrentDictionary<int, ProcessInformation>();
        private int _lastPort = 50000;

        /// <summary>
        /// Settings: the coordinator this process manager reports to, and the paths of the programs it runs.
        /// </summary>
        public Uri ExecutionManagerUri { get; set; }
        public Uri RunnerPath { get; set; }
        public Uri ProfilerPath { get; set; }

        protected override void MapRoutes(WebApplication app)
        {
            app.MapPost("/process/controller", () => Json(Start("controller")));
            app.MapPost("/process/agent", () => Json(Start("agent")));
            app.MapGet("/process/executor", () => Json(RunnerPath));
            app.MapGet("/process/profiler", () => Json(ProfilerPath));
            app.MapDelete("/process/{port}", (int port) => Json(_processes.TryRemove(port, out _)));
            app.MapGet("/status", async () => Json(new ProcessManagerStatus(ExecutionManagerUri, await CoordinatorAnswers(), Report())));
        }

        private ServiceInformation Start(string name)
        {
            int port = Interlocked.Increment(ref _lastPort);
            _processes[port] = new ProcessInformation { Name = name, Port = port };
            return new ServiceInformation { ServiceUri = new UriBuilder(Uri) { Port = port, Path = "" }.Uri };
        }

        /// <summary>
        /// The report of this machine as it stands now.
        /// </summary>
        public ProcessManagerReport Report()
        {
            return new ProcessManagerReport
            {
                MachineDetail = new MachineDetail { MachineName = Environment.MachineName },
                HostAddress = Uri,
                State = MachineState.ReadyToExecute,
                Processes = _processes.Values.OrderBy(process => process.Port).ToList()
            };
        }

        private async Task<bool> CoordinatorAnswers()
        {
            if (ExecutionManagerUri == null)
            {
                return false;
            }
            try
            {
                using var client = new HttpClient();
                return (await client.GetAsync(new Uri(ExecutionManagerUri, "ping"))).IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }
    }
}
