/*
 * Sends commands to extension plug-ins by their Nid, one plug-in or all of them, and finishes
 * their queues.
 */
using FunctionalProgramming;
using MessageBus;
using UniformResourceName;

namespace ExtensionsBridge.Application;

public interface IExtensions
{
    int Count { get; }
    bool CanSend(Nid extensionNid);
    Task<Result<Unit>> Send(Nid extensionNid, Command command);
    Task SendToAll(Func<Nid, Option<Command>> getCommand, Func<Task> ifNone);
    Task Complete();
}
