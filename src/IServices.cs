/*
 * One interface per job the bridge takes from the host; each Handle gets a command whose header
 * carries the channel for its result.
 */
using ExtensionsBridge.Messages.Commands;

namespace ExtensionsBridge.Application;

public interface IInitializeExtensionService
{
    Task Handle(InitializeLibraryManagerCommand c);
}

public interface IResetExtensionsService
{
    Task Handle(ResetExtensionsCommand c);
}

public interface IRenameComponentService
{
    Task Handle(RenameComponentCommand c);
}

public interface IRollbackComponentChangesService
{
    Task Handle(RollbackComponentChangesCommand c);
}
