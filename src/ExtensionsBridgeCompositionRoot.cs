/*
 * Builds one Extensions object from the plug-ins and hands that same instance to all four
 * services, so every job goes through the same extensions. Each service also shares the host's
 * return address, timeout provider, error agent and log agent.
 */
using AgentModel;
using AgentModel.Contract;
using EditorModule.MessageSystem;
using MessageBus;

namespace ExtensionsBridge.Application;

/// <summary>
/// Creates the extension queues and the four services from the host's plug-ins and message bus.
/// </summary>
public sealed class ExtensionsBridgeCompositionRoot
{
    public ExtensionsBridgeCompositionRoot(IEnumerable<ExtensionPluginCompositionRoot> extensions, IReturnAddress returnAddress, ITimeoutProvider timeoutProvider, IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    {
        Extensions = new Extensions(extensions);
        // InitializeExtensionService takes the error and log agents first, unlike the other three
        // services, so keep this argument order when changing its constructor.
        InitializeExtensionService = new InitializeExtensionService(errorHandler, logAgent, Extensions, returnAddress, timeoutProvider);
        ResetExtensionsService = new ResetExtensionsService(Extensions, returnAddress, timeoutProvider, errorHandler, logAgent);
        RenameComponentService = new RenameComponentService(Extensions, returnAddress, timeoutProvider, errorHandler, logAgent);
        RollbackComponentChangesService = new RollbackComponentChangesService(Extensions, returnAddress, timeoutProvider, errorHandler, logAgent);
    }

    public IExtensions Extensions { get; }
    public IInitializeExtensionService InitializeExtensionService { get; }
    public IResetExtensionsService ResetExtensionsService { get; }
    public IRenameComponentService RenameComponentService { get; }
    public IRollbackComponentChangesService RollbackComponentChangesService { get; }
}
