// Stand-in for the execution coordinator, which hands test jobs to the machines whose process
// managers report to it. It keeps the reports and the queued jobs in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Telerik.TestStudio.Shared.Communication.Transports;

namespace Stubs.Services
{
    public class ExecutionCoordinatorStandIn : StandInService
    {
        private readonly ConcurrentDictionary<string, ProcessManagerReport> _reports = new ConcurrentDictionary<string, ProcessManagerReport>();
        private readonly ConcurrentDictionary<Guid, Job> _jobs = new ConcurrentDictionary<Guid, Job>();

        /// <summary>
        /// Setting: the plugins, each by name with its properties (such as CanSendEmail).
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> Plugins { get; set; } = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Setting: where the storage service answers.
        /// </summary>
        public Uri StorageServiceUri { get; set; }

        protected override void MapRoutes(WebApplication app)
        {
            app.MapGet("/machinereport", () => Json(_reports.ToDictionary(report => report.Key, report => ToDroneStatus(report.Value))));
            app.MapGet("/machinereport/{name}", (string name) =>
                _reports.TryGetValue(name, out var report) ? Json(ToDroneStatus(report)) : Results.NotFound());
            app.MapPut("/machinereport/{name}", async (string name, HttpRequest request) =>
            {
                _reports[name] = await Read<ProcessManagerReport>(request);
                return Json(true);
            });
            app.MapDelete("/machinereport/{name}", (string name) => Json(_reports.TryRemove(name, out _)));
            app.MapGet("/processes/{name}", (string name) =>
                _reports.TryGetValue(name, out var report) ? Json(report.Processes ?? new List<ProcessInformation>()) : Results.NotFound());

            app.MapPost("/jobs", async (HttpRequest request) =>
            {
                var job = await Read<Job>(request);
                job.Id = Guid.NewGuid();
                _jobs[job.Id] = job;
                return Json(job.Id);
            });
            app.MapGet("/jobs", () => Json(_jobs.Values));
            app.MapGet("/jobs/{id}", (Guid id) => _jobs.TryGetValue(id, out var job) ? Json(job) : Results.NotFound());
            app.MapPut("/jobs/{id}", async (Guid id, HttpRequest request) =>
            {
                if (!_jobs.ContainsKey(id))
                {
                    return Results.NotFound();
                }
                var job = await Read<Job>(request);
                job.Id = id;
                _jobs[id] = job;
                return Json(id);
            });
            app.MapDelete("/jobs", () =>
            {
                int count = _jobs.Count;
                _jobs.Clear();
                return Json(new JobCancelResult { CancelledJobs = count });
            });
            app.MapDelete("/jobs/{id}", (Guid id) => Json(new JobCancelResult { CancelledJobs = _jobs.TryRemove(id, out _) ? 1 : 0 }));
            app.MapGet("/jobruns", () => Json(_jobs.Keys.ToDictionary(id => id, id => TestListExecutionStatus.Queued)));
            app.MapGet("/HasActiveActions", () => Json(!_jobs.IsEmpty));

            app.MapGet("/plugins", () => Json(Plugins));
            // A licence server: it never grants a licence.
            app.MapGet("/licensinginfo", () => Json(new LicenseInfo { IsLicensed = false }));
            app.MapGet("/storageservice", () => Json(StorageServiceUri));
        }

        private static DroneStatus ToDroneStatus(ProcessManagerReport report)
        {
            return new DroneStatus
            {
                HostAddress = report.HostAddress,
                State = report.State,
                RunningProcesses = report.Processes?.Count ?? 0,
                Details = report.MachineDetail
            };
        }
    }
}
