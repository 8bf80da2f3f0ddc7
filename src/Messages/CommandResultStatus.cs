/*
 * Three-way outcome of the initialize job; the other jobs reply with a bool.
 */
namespace ExtensionsBridge.Messages;

public enum CommandResultStatus
{
    Success,
    Failure,
    Timeout,
}
