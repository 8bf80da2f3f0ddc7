/*
 * Commands the host sends to the bridge's services. Each takes the header with its reply channel
 * in its constructor, and its result type is the record that service replies with. Rename and
 * rollback name the target extension by Nid and the component by Guid.
 */
using ExtensionsBridge.Messages.CommandResults;
using MessageBus;
using UniformResourceName;

namespace ExtensionsBridge.Messages.Commands;

public sealed class InitializeLibraryManagerCommand(Header<InitializeLibraryManagerResult> header) : Command<InitializeLibraryManagerResult>(header)
{
    public string FortManifestFilePath { get; init; }
}

public sealed class ResetExtensionsCommand(Header<ResetExtensionsResult> header) : Command<ResetExtensionsResult>(header);

public sealed class RenameComponentCommand(Header<RenameComponentResult> header) : Command<RenameComponentResult>(header)
{
    public Nid ExtensionNid { get; init; }
    public Guid ComponentUId { get; init; }
    public string NewName { get; init; }
}

public sealed class RollbackComponentChangesCommand(Header<RollbackComponentChangesResult> header) : Command<RollbackComponentChangesResult>(header)
{
    public Nid ExtensionNid { get; init; }
    public Guid ComponentUid { get; init; }
}
