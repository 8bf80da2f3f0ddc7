/*
 * Routes commands to extension plugins through one unbounded channel per plugin, keyed by the
 * plugin's namespace identifier. The constructor starts one background pump per channel, and each
 * pump hands queued commands to that plugin's message end point. Send and SendToAll therefore only
 * enqueue. Complete closes every writer and returns the task that finishes once all pumps have
 * drained their queues.
 */
using EditorModule.MessageSystem;
using FunctionalCollections;
using FunctionalProgramming;
using MessageBus;
using System.Threading.Channels;
using UniformResourceName;
using static FunctionalProgramming.Prelude;

namespace ExtensionsBridge.Application;
internal class Extensions : IExtensions
{
    internal static readonly Nid ConfiguratorV2Nid = new("configuratorV2");
    internal static readonly Nid LibraryManagerNid = new("libraryManager");

    /// <summary>
    /// The constructor throws for any plugin that is not a message end point, so each stored option
    /// holds a value.
    /// </summary>
    private readonly Dictionary<Nid, Option<IMessageEndPoint>> _extensions;
    private readonly Dictionary<Nid, Channel<Command>> _channels;
    private readonly Task _completed;

    public int Count => _extensions.Count;

    public Extensions(IEnumerable<ExtensionPluginCompositionRoot> extensions)
    {
        // Two plugins with the same identifier make ToDictionary throw ArgumentException, and a
        // plugin that is not an end point throws InvalidOperationException.
        _extensions = extensions.ToDictionary(key => key.NamespaceIdentifier, element => element.AsOption<IMessageEndPoint>().ThrowIfNone(() => new InvalidOperationException(string.Format(Properties.Resources.ExtensionNotImplementedMessageEndPoint, element.NamespaceIdentifier))));
        _channels = extensions.ToDictionary(key => key.NamespaceIdentifier, _ => Channel.CreateUnbounded<Command>());
        // The pumps start here, so queued commands are delivered right away, long before Complete
        // is called.
        _completed = Task.Run(async () => await Task.WhenAll(_channels.Select(item => Redirect(item.Value, _extensions[item.Key]))));
    }

    public bool CanSend(Nid extensionNid) => _extensions.ContainsKey(extensionNid);

    public Task<Result<Unit>> Send(Nid extensionNid, Command command) =>
        _channels.GetValueOrNone(extensionNid)
            .Tap(channel => channel.Writer.WriteAsync(command).AsTask())
            .Match(_ => Ok(Unit.Default), () => Failure(new UnavailableExtensionException()));

    public Task SendToAll(Func<Nid, Option<Command>> getCommand, Func<Task> ifNone) =>
        _extensions.ForEach(pair =>
            getCommand(pair.Key)
                .IfNone(ifNone)
                .Tap(command => _channels[pair.Key].Writer.WriteAsync(command).AsTask()));

    public Task Complete()
    {
        // Closing the writers lets each ReadAllAsync loop end once its queue is empty; TryComplete
        // returns false instead of throwing if a writer is already closed.
        _channels.Values.ForEach(channel => channel.Writer.TryComplete());
        return _completed;
    }

    private static async Task Redirect(ChannelReader<Command> input, Option<IMessageEndPoint> endPoint)
    {
        // Awaiting Handle before reading the next command delivers each extension's commands in
        // order, one at a time.
        await foreach (var command in input.ReadAllAsync())
        {
            await endPoint.Tap(point => point.Handle(command));
        }
    }
}
