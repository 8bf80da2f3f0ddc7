namespace ExtensionsBridge.Application;

/// <summary>
/// A command was sent to an extension Nid that no plug-in has.
/// </summary>
public class UnavailableExtensionException : Exception
{
}
