// Replacement of the configurator's message contract: the commands and results that ExtensionsBridge sends and reads.
using MessageBus;

namespace ConfigurationEditor.Messages.CommandResults
{
    public sealed record RenameDeviceResult(bool IsFailure, Guid CorrelationId, IReadOnlyList<string> FileNames);
    public sealed record RollbackChangesResult(bool IsFailure);
    public sealed record ResetResult(bool IsFailure);
}

namespace ConfigurationEditor.Messages.Commands
{
    using ConfigurationEditor.Messages.CommandResults;

    public sealed class RenameDeviceCommand(Header<RenameDeviceResult> header) : Command<RenameDeviceResult>(header)
    {
        public Guid CorrelationId { get; init; }
        public string DeviceName { get; init; }
    }

    public sealed class RollbackChangesCommand(Header<RollbackChangesResult> header) : Command<RollbackChangesResult>(header)
    {
        public Guid CorrelationId { get; init; }
    }

    public sealed class ResetCommand(Header<ResetResult> header) : Command<ResetResult>(header);
}
