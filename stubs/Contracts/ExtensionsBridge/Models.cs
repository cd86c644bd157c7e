// Contract of the IDE's ExtensionsBridge module (the bridge to the library manager and the extension editors), written as a stand-in because the module's own assembly can't be had.
namespace ExtensionsBridge.Messages;

/// <summary>How the library manager answered: done, failed, or skipped because it had nothing to do.</summary>
public enum CommandResultStatus
{
    Success,
    Failure,
    Skip,
}
