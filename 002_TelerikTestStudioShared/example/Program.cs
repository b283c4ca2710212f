using System;
using Autofac;
using Newtonsoft.Json;
using Stubs.Services;
using Telerik.TestStudio.Interfaces.Serialization;
using Telerik.TestStudio.Shared;
using Telerik.TestStudio.Shared.Communication.Interfaces;
using Telerik.TestStudio.Shared.Communication.Transports;

// A caller of the library: it hands in its own serializer, joins the library with SharedModule and
// talks to the stand-in coordinator and process manager.
await using var coordinator = new ExecutionCoordinatorStandIn();
await using var processManager = new ProcessManagerStandIn();
await coordinator.StartAsync();
// The process manager's status route pings this address; while it is null, that route reports the
// coordinator as not answering.
processManager.ExecutionManagerUri = coordinator.Uri;
await processManager.StartAsync();

var builder = new ContainerBuilder();
builder.RegisterModule<SharedModule>();
// Registered after the module: if the module also registered an ISerializerService, Autofac would
// resolve this one, since the last registration wins.
builder.RegisterType<JsonSerializerService>().As<ISerializerService>();
using var container = builder.Build();
// The TypedParameter fills the constructor's Uri argument at resolve time, so each layer talks to
// the address handed in here.
var executionManager = container.Resolve<IExecutionManagerCommunicationLayer>(new TypedParameter(typeof(Uri), coordinator.Uri));
var machine = container.Resolve<IProcessManagerCommunicationLayer>(new TypedParameter(typeof(Uri), processManager.Uri));

foreach (var name in new[] { "Smoke tests", "Regression tests" })
{
    // QueueJobRun gives a Guid?, and a null id prints as nothing after "job".
    Console.WriteLine("Queued '" + name + "' as job " + await executionManager.QueueJobRun(new Job { Name = name }));
}
foreach (var job in await executionManager.GetJobsAsync())
{
    Console.WriteLine("Job " + job.Id + ": " + job.Name);
}

// Report() takes a snapshot of the process manager now: state ReadyToExecute and an empty process
// list, since no controller has been started yet.
await executionManager.ReportProcessManagerToExecutionManager(processManager.Report());
foreach (var drone in await executionManager.GetAvailableDronesAsync())
{
    Console.WriteLine("Ready machine " + drone.Key + " at " + drone.Value.HostAddress);
}

var controller = await machine.StartControllerAsync();
Console.WriteLine("Controller started at " + controller.ServiceUri);
// The process manager records each started process under its port, and that port is the one in the
// controller's address.
Console.WriteLine("Controller killed: " + await machine.KillChildProcess(controller.ServiceUri.Port));

/// <summary>
/// The caller's serializer: plain JSON.
/// </summary>
class JsonSerializerService : ISerializerService
{
    /// <summary>
    /// The getter always returns this same instance, so settings changed on it later apply to every
    /// call below.
    /// </summary>
    public JsonSerializerSettings SerializerSettings { get; } = new JsonSerializerSettings();

    public T DeserializeFromJSON<T>(string json, bool useNamespaces)
    {
        return JsonConvert.DeserializeObject<T>(json, SerializerSettings);
    }
}
