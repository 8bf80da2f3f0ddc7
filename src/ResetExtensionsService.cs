/*
 * Resets every registered extension and reports one boolean on the caller's result channel. A
 * counting trigger is created with the number of extensions. Each known extension gets a reset
 * command with its own trigger and timer, and that trigger forwards the reply to the counting
 * trigger.
 */
using AgentModel;
using AgentModel.Contract;
using ExtensionsBridge.Messages.Commands;
using FunctionalProgramming;
using MessageBus;
using UniformResourceName;
using static FunctionalProgramming.Prelude;
namespace ExtensionsBridge.Application;

internal class ResetExtensionsService : IResetExtensionsService
{
    private readonly IExtensions _extensions;
    private readonly IReturnAddress _returnAddress;
    private readonly ITimeoutProvider _timeoutProvider;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;

    public ResetExtensionsService(IExtensions extensions, IReturnAddress returnAddress, ITimeoutProvider timeoutProvider, IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    {
        _extensions = extensions;
        _returnAddress = returnAddress;
        _timeoutProvider = timeoutProvider;
        _errorHandler = errorHandler;
        _logAgent = logAgent;
    }

    /// <summary>
    /// With no extensions registered, false is sent at once. Otherwise the counting trigger
    /// receives the extension count, so with two registered extensions it expects a signal from
    /// each. An extension for which GetCommandByNid yields none is signalled straight away through
    /// the ifNone callback, so it still counts toward the total.
    /// </summary>
    public Task Handle(ResetExtensionsCommand c) =>
        Some(_extensions.Count)
            .Where(count => count > 0)
            .IfNone(() => c.Header.ResultChannel.Send(new(false)))
            .Map(count => Trigger.CreateByCount(count, () => c.Header.ResultChannel.Send(new(false)), () => c.Header.ResultChannel.Send(new(true))))
            .Tap(trigger => _extensions.SendToAll(nid => GetCommandByNid(nid, trigger.Signal, trigger.SignalError), trigger.Signal));

    /// <summary>
    /// Only the configurator and library manager extensions get a reset command. Each per-extension
    /// trigger uses the counting trigger's Signal and SignalError as its callbacks, and a failed
    /// reply result calls SignalError.
    /// </summary>
    private Option<Command> GetCommandByNid(Nid nid, Func<Task> ok, Func<Task> failure) =>
        nid == Extensions.ConfiguratorV2Nid
            ? Some<Trigger>(CreateTrigger<ConfigurationEditor.Messages.Commands.ResetCommand>(nid, ok, failure)).Map<Trigger, Command>(trigger =>
                new ConfigurationEditor.Messages.Commands.ResetCommand(_returnAddress.CreateHeader<ConfigurationEditor.Messages.CommandResults.ResetResult>(_returnAddress.CreateSingleMessageChannel<ConfigurationEditor.Messages.CommandResults.ResetResult>(r => r.IsFailure ? trigger.SignalError() : trigger.Signal()))))
        : nid == Extensions.LibraryManagerNid
            ? Some<Trigger>(CreateTrigger<LibraryManager.Messages.Commands.ResetCommand>(nid, ok, failure)).Map<Trigger, Command>(trigger =>
                new LibraryManager.Messages.Commands.ResetCommand(_returnAddress.CreateHeader<LibraryManager.Messages.CommandResults.ResetResult>(_returnAddress.CreateSingleMessageChannel<LibraryManager.Messages.CommandResults.ResetResult>(r => r.IsFailure ? trigger.SignalError() : trigger.Signal()))))
            : None;

    /// <summary>
    /// The timer callback only logs the expired wait, naming the command type and extension.
    /// </summary>
    private Trigger CreateTrigger<TCommand>(Nid extensionNid, Func<Task> ok, Func<Task> failure) =>
        Trigger.Create(ok, failure, _timeoutProvider.Start(5000, () => _logAgent.Send(new LogMessage(Properties.Resources.CommandResponseTimeoutExpired, typeof(TCommand), extensionNid)), _errorHandler));
}
