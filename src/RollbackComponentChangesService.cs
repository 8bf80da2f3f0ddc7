/*
 * Rolls back a component's pending changes by sending a rollback command to the configurator
 * extension. It reports success or failure on the caller's result channel. A trigger joins the two
 * reply callbacks with a timer.
 */
using AgentModel;
using AgentModel.Contract;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.CommandResults;
using ExtensionsBridge.Messages.Commands;
using ExtensionsBridge.Messages.CommandResults;
using FunctionalProgramming;
using MessageBus;
using UniformResourceName;
namespace ExtensionsBridge.Application;
internal class RollbackComponentChangesService : IRollbackComponentChangesService
{
    private readonly IExtensions _extensions;
    private readonly IReturnAddress _returnAddress;
    private readonly ITimeoutProvider _timeoutProvider;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;

    public RollbackComponentChangesService(IExtensions extensions, IReturnAddress returnAddress, ITimeoutProvider timeoutProvider, IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    {
        _extensions = extensions;
        _returnAddress = returnAddress;
        _timeoutProvider = timeoutProvider;
        _errorHandler = errorHandler;
        _logAgent = logAgent;
    }

    public Task Handle(RollbackComponentChangesCommand c)
    {
        var extensionNid = c.ExtensionNid;
        // Only the configurator extension is handled; any other identifier reaches the
        // NotSupportedException, which is thrown synchronously.
        if (extensionNid == Extensions.ConfiguratorV2Nid)
        {
            // The component id travels as CorrelationId, and a failed reply calls SignalError, so
            // the caller gets a failure result. A failed Send, for example for an unregistered
            // extension, also goes to SignalError, and its exception is dropped.
            return CreateTrigger<RollbackChangesCommand>(extensionNid, () => c.Header.ResultChannel.Send(RollbackComponentChangesResult.AsSuccess()), () => c.Header.ResultChannel.Send(RollbackComponentChangesResult.AsFailure()))
                .AsTask()
                .Then(trigger => _extensions.Send(extensionNid, new RollbackChangesCommand(_returnAddress.CreateHeader<RollbackChangesResult>(_returnAddress.CreateSingleMessageChannel<RollbackChangesResult>(r => r.IsFailure ? trigger.SignalError() : trigger.Signal()))) { CorrelationId = c.ComponentUid })
                    .MatchError(_ => trigger.SignalError()));
        }

        throw new NotSupportedException();
    }

    /// <summary>
    /// Unlike the rename service's timer, this timeout callback only logs and does not call failure
    /// itself.
    /// </summary>
    private Trigger CreateTrigger<TCommand>(Nid extensionNid, Func<Task> ok, Func<Task> failure) =>
        Trigger.Create(ok, failure, _timeoutProvider.Start(5000, () => _logAgent.Send(new LogMessage(Properties.Resources.CommandResponseTimeoutExpired, typeof(TCommand), extensionNid)), _errorHandler));
}
