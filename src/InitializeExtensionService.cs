/*
 * Forwards an initialize request with the manifest path to the library manager extension and
 * reports the outcome on the caller's result channel. A trigger built from two reply callbacks and
 * a timer links the extension's InitResult back to that channel.
 */
using AgentModel;
using AgentModel.Contract;
using ExtensionsBridge.Messages.Commands;
using FunctionalProgramming;
using MessageBus;
using static FunctionalProgramming.Prelude;
namespace ExtensionsBridge.Application;

internal sealed class InitializeExtensionService : IInitializeExtensionService
{
    private readonly IExtensions _extensions;
    private readonly IReturnAddress _returnAddress;
    private readonly ITimeoutProvider _timeoutProvider;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    public InitializeExtensionService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IExtensions extensions,
        IReturnAddress returnAddress,
        ITimeoutProvider timeoutProvider)
    {
        _extensions = extensions;
        _returnAddress = returnAddress;
        _timeoutProvider = timeoutProvider;
        _errorHandler = errorHandler;
        _logAgent = logAgent;
    }

    /// <summary>
    /// When no library manager is registered, Failure is sent at once and the chain stops, so no
    /// command or timer is created. Otherwise the InitCommand carries a single-message reply
    /// channel. A failed InitResult calls SignalError, which runs the second callback and so
    /// reports Timeout rather than Failure.
    /// </summary>
    public Task Handle(InitializeLibraryManagerCommand c) =>
        Some()
            .Where(_ => _extensions.CanSend(Extensions.LibraryManagerNid))
            .IfNone(() => c.Header.ResultChannel.Send(new(ExtensionsBridge.Messages.CommandResultStatus.Failure)))
            .Map(_ => CreateTrigger(
                () => c.Header.ResultChannel.Send(new(ExtensionsBridge.Messages.CommandResultStatus.Success)),
                () => c.Header.ResultChannel.Send(new(ExtensionsBridge.Messages.CommandResultStatus.Timeout))))
            .Tap(trigger => _extensions.Send(Extensions.LibraryManagerNid,
                             new LibraryManager.Messages.Commands.InitCommand(_returnAddress.CreateHeader<LibraryManager.Messages.CommandResults.InitResult>(_returnAddress.CreateSingleMessageChannel<LibraryManager.Messages.CommandResults.InitResult>(r => r.IsFailure ? trigger.SignalError() : trigger.Signal())))
                             { FortTomlFilePath = c.FortManifestFilePath }))
            .Ignore();

    /// <summary>
    /// The timer started with 5000 only writes a log entry naming this command type and the library
    /// manager.
    /// </summary>
    private Trigger CreateTrigger(Func<Task> ok, Func<Task> failure) =>
        Trigger.Create(ok, failure, _timeoutProvider.Start(5000, () => _logAgent.Send(new LogMessage(Properties.Resources.CommandResponseTimeoutExpired, typeof(InitializeLibraryManagerCommand), Extensions.LibraryManagerNid)), _errorHandler));
}
