using AgentModel;
using AgentModel.Contract;
using ConfigurationEditor;
using EditorModule.MessageSystem;
using ExtensionsBridge.Application;
using ExtensionsBridge.Messages;
using ExtensionsBridge.Messages.CommandResults;
using FunctionalProgramming;
using LibraryManager;
using LibraryManager.Messages.Commands;
using MessageBus;
using UniformResourceName;
using Xunit;

namespace ExtensionsBridge.Tests;

// Each job through the composition root; the class is also the log and a timeout provider that expires at once.
public class BridgeTests : IAgent<LogMessage>, IAgent<Exception>, ITimeoutProvider
{
    private static readonly Nid Configurator = new("configuratorV2");
    private static readonly Nid Library = new("libraryManager");
    /// <summary>
    /// Static and so shared by every test, while xUnit creates a new class instance per test,
    /// giving each test a fresh configurator whose Motor starts as "Motor".
    /// </summary>
    private static readonly Guid Motor = Guid.NewGuid();
    private readonly ConfiguratorStandIn _configurator = new(new Dictionary<Guid, string> { [Motor] = "Motor" });
    private readonly ReturnAddress _returnAddress = new();
    private readonly List<LogMessage> _log = [];
    /// <summary>
    /// Not readonly so a test can swap in this instance as a provider whose timeouts expire at
    /// once.
    /// </summary>
    private ITimeoutProvider _timeouts = new TimeoutProvider();

    [Fact]
    public async Task Extensions_hand_on_queued_commands_in_order_one_at_a_time()
    {
        // busy counts handlers running at the same time; each handler asserts it is the only one
        // on entry, so overlapping hand-off would fail the test.
        var (handled, busy) = (new List<Command>(), 0);
        var recorder = new Extension("recorder", async c => { Assert.Equal(1, Interlocked.Increment(ref busy)); await Task.Delay(10); handled.Add(c); Interlocked.Decrement(ref busy); });
        var bridge = Bridge(recorder);
        // Headers are null because the recorder never replies.
        Command[] commands = [new ResetCommand(null), new ResetCommand(null), new InitCommand(null)];
        // The first two commands go to the recorder by Nid, the third through SendToAll with a
        // function that gives it for any Nid; with only the recorder registered, it gets the third
        // once.
        foreach (var command in commands[..2]) await bridge.Extensions.Send(recorder.NamespaceIdentifier, command);
        await bridge.Extensions.SendToAll(_ => Prelude.Some(commands[2]), () => Task.CompletedTask);
        // Complete is awaited before comparing so all three commands have been handled; handled
        // must equal the send order.
        await bridge.Extensions.Complete();
        Assert.Equal(commands, handled);
    }

    [Fact]
    public async Task Extensions_refuse_a_plug_in_without_end_point_and_a_send_to_an_unknown_nid()
    {
        // A plug-in that is not an IMessageEndPoint is expected to be refused when the bridge is
        // built, with exactly this message.
        Assert.Equal("The extension plain does not implement a message end point.", Assert.Throws<InvalidOperationException>(() => Bridge(new NoEndPoint())).Message);
        Exception error = null;
        // A bridge without plug-ins has no configurator, so the send should give a Result holding
        // an error, which MatchError stores in error.
        await Bridge().Extensions.Send(Configurator, new ResetCommand(null)).MatchError(e => Task.FromResult(error = e));
        Assert.IsType<UnavailableExtensionException>(error);
    }

    [Fact]
    public async Task Initialize_replies_success_failure_without_library_manager_and_timeout_when_it_fails()
    {
        var library = Bridge(new LibraryManagerStandIn()).InitializeExtensionService;
        await library.Handle(new(Reply<InitializeLibraryManagerResult>(out var reply)) { FortManifestFilePath = typeof(BridgeTests).Assembly.Location });
        await library.Handle(new(Reply<InitializeLibraryManagerResult>(out var failed)) { FortManifestFilePath = "missing" });
        // Without a library manager plug-in the status should be Failure.
        await Bridge().InitializeExtensionService.Handle(new(Reply<InitializeLibraryManagerResult>(out var missing)));
        Assert.Equal(CommandResultStatus.Success, (await reply).Status);
        Assert.Equal(CommandResultStatus.Timeout, (await failed).Status);
        Assert.Equal(CommandResultStatus.Failure, (await missing).Status);
    }

    [Fact]
    public async Task Reset_replies_true_when_all_answered_well_and_false_without_extensions_or_when_one_fails()
    {
        // The "other" plug-in never answers any command, yet the reset is still expected to
        // succeed.
        await Bridge(_configurator, new LibraryManagerStandIn(), new Extension("other", _ => Task.CompletedTask)).ResetExtensionsService.Handle(new(Reply<ResetExtensionsResult>(out var reply)));
        await Bridge().ResetExtensionsService.Handle(new(Reply<ResetExtensionsResult>(out var none)));
        // A plug-in under the library manager's Nid replies ResetResult with IsFailure true, which
        // should make the whole reset fail even though the configurator succeeds.
        await Bridge(_configurator, new Extension(Library.Value, c => ((ResetCommand)c).Header.ResultChannel.Send(new(true)))).ResetExtensionsService.Handle(new(Reply<ResetExtensionsResult>(out var failed)));
        Assert.True((await reply).IsSuccess);
        Assert.False((await none).IsSuccess);
        Assert.False((await failed).IsSuccess);
    }

    [Fact]
    public async Task Rename_replies_the_file_names_or_a_failure_also_after_logging_an_expiry_and_refuses_other_nids()
    {
        var rename = Bridge(_configurator).RenameComponentService;
        await rename.Handle(new(Reply<RenameComponentResult>(out var reply)) { ExtensionNid = Configurator, ComponentUId = Motor, NewName = "Pump" });
        await rename.Handle(new(Reply<RenameComponentResult>(out var failed)) { ExtensionNid = Configurator, ComponentUId = Motor, NewName = "" });
        // A null header is enough here: the call is expected to throw before any reply is sent.
        await Assert.ThrowsAsync<NotSupportedException>(() => rename.Handle(new(null) { ExtensionNid = Library }));
        _timeouts = this;
        // This plug-in never answers, and the swapped-in timeout provider runs the expiry inside
        // Start, so the reply should be a failure and exactly one log entry should name
        // configuratorV2.
        await Bridge(new Extension(Configurator.Value, _ => Task.CompletedTask)).RenameComponentService.Handle(new(Reply<RenameComponentResult>(out var expired)) { ExtensionNid = Configurator });
        Assert.Equal(Motor, (await reply).CorrelationId);
        Assert.Equal(["Pump.device"], (await reply).FileNames);
        Assert.False((await failed).IsSuccess);
        Assert.False((await expired).IsSuccess);
        // Assert.Single also shows that the two earlier renames logged nothing.
        Assert.Contains("configuratorV2", Assert.Single(_log).ToString());
    }

    [Fact]
    public async Task Rollback_replies_success_or_failure_only_logs_an_expiry_and_refuses_other_nids()
    {
        var rollback = Bridge(_configurator).RollbackComponentChangesService;
        await rollback.Handle(new(Reply<RollbackComponentChangesResult>(out var reply)) { ExtensionNid = Configurator, ComponentUid = Motor });
        await rollback.Handle(new(Reply<RollbackComponentChangesResult>(out var failed)) { ExtensionNid = Configurator });
        await Assert.ThrowsAsync<NotSupportedException>(() => rollback.Handle(new(null) { ExtensionNid = Library }));
        _timeouts = this;
        // A plug-in that never answers, used with the at-once timeouts set just above.
        var silent = Bridge(new Extension(Configurator.Value, _ => Task.CompletedTask));
        await silent.RollbackComponentChangesService.Handle(new(Reply<RollbackComponentChangesResult>(out var expired)) { ExtensionNid = Configurator });
        // Complete is awaited so the bridge's work for the expired rollback is done before
        // checking that its reply never came.
        await silent.Extensions.Complete();
        Assert.True((await reply).IsSuccess);
        Assert.False((await failed).IsSuccess);
        Assert.Single(_log);
        // Unlike rename, an expired rollback should only log: the reply task is still pending, and
        // its ten-second limit has not passed yet.
        Assert.False(expired.IsCompleted);
    }

    Task IAgent<LogMessage>.Send(LogMessage message)
    {
        _log.Add(message);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns a faulted task, so an error sent to this agent surfaces to whoever awaits the Send.
    /// </summary>
    Task IAgent<Exception>.Send(Exception error) => Task.FromException(error);

    /// <summary>
    /// Calls expired at once without awaiting it and returns a source that is never canceled;
    /// expired runs synchronously up to its first incomplete await before Start returns.
    /// </summary>
    CancellationTokenSource ITimeoutProvider.Start(int milliseconds, Func<Task> expired, IAgent<Exception> errorHandler)
    {
        expired();
        return new();
    }

    /// <summary>
    /// this serves as both the error agent and the log agent.
    /// </summary>
    private ExtensionsBridgeCompositionRoot Bridge(params ExtensionPluginCompositionRoot[] extensions) => new(extensions, _returnAddress, _timeouts, this, this);

    /// <summary>
    /// The channel passes on only the first reply; the returned task throws TimeoutException if no
    /// reply comes within ten seconds.
    /// </summary>
    private Header<T> Reply<T>(out Task<T> reply)
    {
        var source = new TaskCompletionSource<T>();
        reply = source.Task.WaitAsync(TimeSpan.FromSeconds(10));
        return _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<T>(r => Task.FromResult(source.TrySetResult(r))));
    }

    /// <summary>
    /// Inline plug-in with any Nid that hands each command to the given delegate.
    /// </summary>
    private sealed class Extension(string nid, Func<Command, Task> handle) : ExtensionPluginCompositionRoot(new(nid)), IMessageEndPoint
    {
        public Task Handle(Command command) => handle(command);
    }

    /// <summary>
    /// A plug-in without IMessageEndPoint, used to check that the bridge refuses it.
    /// </summary>
    private sealed class NoEndPoint() : ExtensionPluginCompositionRoot(new("plain"));
}
