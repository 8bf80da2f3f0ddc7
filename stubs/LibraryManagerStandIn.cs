// Stand-in for the library manager extension ("libraryManager"), a whole other component not rebuilt here: init needs an existing manifest file.
using EditorModule.MessageSystem;
using LibraryManager.Messages.Commands;
using MessageBus;

namespace LibraryManager;

public sealed class LibraryManagerStandIn() : ExtensionPluginCompositionRoot(new("libraryManager")), IMessageEndPoint
{
    public Task Handle(Command command) => command switch
    {
        InitCommand c => c.Header.ResultChannel.Send(new(!File.Exists(c.FortTomlFilePath))),
        ResetCommand c => c.Header.ResultChannel.Send(new(false)),
        _ => Task.CompletedTask,
    };
}
