// Replacement of the library manager's message contract: the commands and results that ExtensionsBridge sends and reads.
using MessageBus;

namespace LibraryManager.Messages.CommandResults
{
    public sealed record InitResult(bool IsFailure);
    public sealed record ResetResult(bool IsFailure);
}

namespace LibraryManager.Messages.Commands
{
    using LibraryManager.Messages.CommandResults;

    public sealed class InitCommand(Header<InitResult> header) : Command<InitResult>(header)
    {
        public string FortTomlFilePath { get; init; }
    }

    public sealed class ResetCommand(Header<ResetResult> header) : Command<ResetResult>(header);
}
