// Stand-in for the configurator extension ("configuratorV2"), a whole other component not rebuilt here: it keeps the names of the devices handed to it.
using ConfigurationEditor.Messages.Commands;
using EditorModule.MessageSystem;
using MessageBus;

namespace ConfigurationEditor;

public sealed class ConfiguratorStandIn(IReadOnlyDictionary<Guid, string> devices) : ExtensionPluginCompositionRoot(new("configuratorV2")), IMessageEndPoint
{
    private readonly Dictionary<Guid, string> _original = new(devices);
    private readonly Dictionary<Guid, string> _names = new(devices);

    public IReadOnlyDictionary<Guid, string> Devices => _names;

    public Task Handle(Command command) => command switch
    {
        RenameDeviceCommand c when _names.ContainsKey(c.CorrelationId) && !string.IsNullOrEmpty(c.DeviceName) => Rename(c),
        RenameDeviceCommand c => c.Header.ResultChannel.Send(new(true, c.CorrelationId, [])),
        RollbackChangesCommand c => c.Header.ResultChannel.Send(new(!Restore(c.CorrelationId))),
        ResetCommand c => c.Header.ResultChannel.Send(new(!_original.Keys.All(Restore))),
        _ => Task.CompletedTask,
    };

    private Task Rename(RenameDeviceCommand c)
    {
        _names[c.CorrelationId] = c.DeviceName;
        return c.Header.ResultChannel.Send(new(false, c.CorrelationId, [c.DeviceName + ".device"]));
    }

    private bool Restore(Guid device)
    {
        if (!_original.TryGetValue(device, out var name)) return false;
        _names[device] = name;
        return true;
    }
}
