// The host's part: joins the bridge with the two stand-in extensions and prints each job's reply.
using AgentModel;
using AgentModel.Contract;
using ConfigurationEditor;
using ExtensionsBridge.Application;
using ExtensionsBridge.Messages.CommandResults;
using LibraryManager;
using MessageBus;

var (motor, sensor) = (Guid.NewGuid(), Guid.NewGuid());
var configurator = new ConfiguratorStandIn(new Dictionary<Guid, string> { [motor] = "Motor", [sensor] = "Sensor" });
// The same return address goes to the bridge and to Ask, which builds every reply header from it.
var returnAddress = new ReturnAddress();
var bridge = new ExtensionsBridgeCompositionRoot([configurator, new LibraryManagerStandIn()], returnAddress, new TimeoutProvider(), new ConsoleAgent<Exception>(), new ConsoleAgent<LogMessage>());
var manifest = Path.GetTempFileName();

foreach (var path in new[] { manifest, manifest + ".missing" })
    Console.WriteLine($"init {path}: {await Ask<InitializeLibraryManagerResult>(h => bridge.InitializeExtensionService.Handle(new(h) { FortManifestFilePath = path }))}");
foreach (var (device, name) in new[] { (motor, "Pump"), (sensor, "") })
{
    var renamed = await Ask<RenameComponentResult>(h => bridge.RenameComponentService.Handle(new(h) { ExtensionNid = configurator.NamespaceIdentifier, ComponentUId = device, NewName = name }));
    Console.WriteLine($"rename {device} to '{name}': {renamed.IsSuccess} {renamed.CorrelationId} {string.Join(", ", renamed.FileNames)}");
}

Console.WriteLine($"devices: {string.Join(", ", configurator.Devices.Values)}");
Console.WriteLine($"roll back: {await Ask<RollbackComponentChangesResult>(h => bridge.RollbackComponentChangesService.Handle(new(h) { ExtensionNid = configurator.NamespaceIdentifier, ComponentUid = motor }))}");
Console.WriteLine($"reset all: {await Ask<ResetExtensionsResult>(h => bridge.ResetExtensionsService.Handle(new(h)))}");
try
{
    // The header is null because no reply is awaited: a rename aimed at the library manager's Nid
    // is expected to throw NotSupportedException, as the tests also check.
    await bridge.RenameComponentService.Handle(new(null) { ExtensionNid = new("libraryManager") });
}
catch (NotSupportedException e)
{
    Console.WriteLine($"rename through libraryManager: {e.GetType().Name}");
}

// Complete is awaited so the commands still queued for the extensions are handled before the names
// are printed again.
await bridge.Extensions.Complete();
Console.WriteLine($"devices: {string.Join(", ", configurator.Devices.Values)}");
File.Delete(manifest);

// Builds a reply header on a single-message channel that completes a TaskCompletionSource, runs
// the service call, then waits for the first reply; the channel drops later replies.
async Task<T> Ask<T>(Func<Header<T>, Task> handle)
{
    var reply = new TaskCompletionSource<T>();
    await handle(returnAddress.CreateHeader(returnAddress.CreateSingleMessageChannel<T>(r => Task.FromResult(reply.TrySetResult(r)))));
    return await reply.Task;
}

class ConsoleAgent<T> : IAgent<T>
{
    /// <summary>
    /// Writes message.ToString(), so a LogMessage prints its formatted text.
    /// </summary>
    public Task Send(T message) => Console.Out.WriteLineAsync(message.ToString());
}
