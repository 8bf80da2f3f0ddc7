/*
 * Result records the bridge sends back to the host. Only the initialize result carries a three-way
 * status; the others carry IsSuccess.
 */
namespace ExtensionsBridge.Messages.CommandResults;

public sealed record InitializeLibraryManagerResult(CommandResultStatus Status);

public sealed record ResetExtensionsResult(bool IsSuccess);

public sealed record RenameComponentResult(bool IsSuccess, Guid CorrelationId, IReadOnlyList<string> FileNames)
{
    public static RenameComponentResult AsSuccess(Guid correlationId, IReadOnlyList<string> fileNames) => new(true, correlationId, fileNames);
    /// <summary>
    /// A failure carries Guid.Empty and no file names, so callers should check IsSuccess before
    /// reading the other two values.
    /// </summary>
    public static RenameComponentResult AsFailure() => new(false, Guid.Empty, []);
}

public sealed record RollbackComponentChangesResult(bool IsSuccess)
{
    public static RollbackComponentChangesResult AsSuccess() => new(true);
    public static RollbackComponentChangesResult AsFailure() => new(false);
}
