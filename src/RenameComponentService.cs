/*
 * Renames a component by sending a rename-device command to the configurator extension. It turns
 * the reply into a rename result on the caller's channel. A typed trigger passes either the
 * RenameDeviceResult or an exception to one of two callbacks. Its timer callback also runs the
 * failure path when the wait expires.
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

public class RenameComponentService : IRenameComponentService
{
    private readonly IExtensions _extensions;
    private readonly IReturnAddress _returnAddress;
    private readonly ITimeoutProvider _timeoutProvider;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;

    public RenameComponentService(IExtensions extensions, IReturnAddress returnAddress, ITimeoutProvider timeoutProvider, IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    {
        _extensions = extensions;
        _returnAddress = returnAddress;
        _timeoutProvider = timeoutProvider;
        _errorHandler = errorHandler;
        _logAgent = logAgent;
    }

    /// <summary>
    /// Any extension other than the configurator is rejected by throwing here, not by returning a
    /// faulted task.
    /// </summary>
    public Task Handle(RenameComponentCommand c)
    {
        if (c.ExtensionNid == Extensions.ConfiguratorV2Nid)
        {
            return RenameDevice(c.Header.ResultChannel, c.ExtensionNid, c.ComponentUId, c.NewName);
        }

        throw new NotSupportedException();
    }

    /// <summary>
    /// A failed reply becomes a failure result; otherwise the correlation id and file names are
    /// passed on. If Send fails, for example because no configurator is registered, its exception
    /// goes straight to SignalError and the caller gets a failure result.
    /// </summary>
    private Task RenameDevice(IMessageChannel<RenameComponentResult> returnChannel, Nid extensionNid, Guid componentUId, string newName) =>
        CreateTrigger<RenameComponentCommand>(extensionNid,
            result => result.IsFailure ? returnChannel.Send(RenameComponentResult.AsFailure()) : returnChannel.Send(RenameComponentResult.AsSuccess(result.CorrelationId, result.FileNames)),
            _ => returnChannel.Send(RenameComponentResult.AsFailure()))
        .AsTask()
        .Then(trigger =>
            _extensions.Send(extensionNid,
                new RenameDeviceCommand(_returnAddress.CreateHeader<RenameDeviceResult>(_returnAddress.CreateSingleMessageChannel<RenameDeviceResult>(trigger.Signal)))
                { CorrelationId = componentUId, DeviceName = newName })
            .MatchError(trigger.SignalError));

    /// <summary>
    /// TCommand only names the command type in the log entry. After logging, the timer callback
    /// also calls failure with an InvalidOperationException.
    /// </summary>
    private Trigger<RenameDeviceResult, Exception> CreateTrigger<TCommand>(Nid extensionNid, Func<RenameDeviceResult, Task> ok, Func<Exception, Task> failure) =>
        Trigger.Create<RenameDeviceResult, Exception>(ok, failure, _timeoutProvider.Start(5000, () => _logAgent.Send(new LogMessage(Properties.Resources.CommandResponseTimeoutExpired, typeof(TCommand), extensionNid)).Then(() => failure(new InvalidOperationException())), _errorHandler));
}
