// The host's part: joins the bridge with the two stand-in extensions and runs each job once.
using AgentModel;
using AgentModel.Contract;
using ConfigurationEditor;
using ExtensionsBridge.Application;
using ExtensionsBridge.Messages.CommandResults;
using LibraryManager;
using MessageBus;
using UniformResourceName;

var (motor, sensor) = (Guid.NewGuid(), Guid.NewGuid());
var configurator = new ConfiguratorStandIn(new Dictionary<Guid, string> { [motor] = "Motor", [sensor] = "Sensor" });
var returnAddress = new ReturnAddress();
var bridge = new ExtensionsBridgeCompositionRoot([configurator, new LibraryManagerStandIn()], returnAddress, new TimeoutProvider(), new ConsoleAgent<Exception>(), new ConsoleAgent<LogMessage>());
var manifest = Path.GetTempFileName();

foreach (var path in new[] { manifest, manifest + ".missing" })
{
    Console.WriteLine($"init {path}: {(await Ask<InitializeLibraryManagerResult>(h => bridge.InitializeExtensionService.Handle(new(h) { FortManifestFilePath = path }))).Status}");
}

foreach (var (device, name) in new[] { (motor, "Pump"), (sensor, "") })
{
    var renamed = await Ask<RenameComponentResult>(h => bridge.RenameComponentService.Handle(new(h) { ExtensionNid = configurator.NamespaceIdentifier, ComponentUId = device, NewName = name }));
    Console.WriteLine($"rename {device} to '{name}': {renamed.IsSuccess} {string.Join(", ", renamed.FileNames)}");
}

Console.WriteLine($"devices: {string.Join(", ", configurator.Devices.Values)}");
Console.WriteLine($"roll back {motor}: {(await Ask<RollbackComponentChangesResult>(h => bridge.RollbackComponentChangesService.Handle(new(h) { ExtensionNid = configurator.NamespaceIdentifier, ComponentUid = motor }))).IsSuccess}");
Console.WriteLine($"reset all: {(await Ask<ResetExtensionsResult>(h => bridge.ResetExtensionsService.Handle(new(h)))).IsSuccess}");
try
{
    await bridge.RenameComponentService.Handle(new(returnAddress.CreateHeader(returnAddress.CreateSingleMessageChannel<RenameComponentResult>(_ => Task.CompletedTask))) { ExtensionNid = new Nid("libraryManager"), NewName = "Pump" });
}
catch (NotSupportedException e)
{
    Console.WriteLine($"rename through libraryManager: {e.Message}");
}

await bridge.Extensions.Complete();
Console.WriteLine($"devices: {string.Join(", ", configurator.Devices.Values)}");
File.Delete(manifest);

// Sends a command with a header whose single-message channel completes the returned task.
async Task<T> Ask<T>(Func<Header<T>, Task> send)
{
    var reply = new TaskCompletionSource<T>();
    await send(returnAddress.CreateHeader(returnAddress.CreateSingleMessageChannel<T>(r => Task.FromResult(reply.TrySetResult(r)))));
    return await reply.Task;
}

class ConsoleAgent<T> : IAgent<T>
{
    public Task Send(T message)
    {
        Console.WriteLine(message);
        return Task.CompletedTask;
    }
}
