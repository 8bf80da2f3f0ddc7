// Replacement of the maker's EditorModule.MessageSystem library: an extension plug-in and the end point that takes its commands.
using MessageBus;
using UniformResourceName;

namespace EditorModule.MessageSystem;

public interface IMessageEndPoint
{
    Task Handle(Command command);
}

public abstract class ExtensionPluginCompositionRoot(Nid namespaceIdentifier)
{
    public Nid NamespaceIdentifier { get; } = namespaceIdentifier;
}
