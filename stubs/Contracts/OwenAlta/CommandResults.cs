// Contract of the IDE's OwenAlta module (the IDE shell: editor tabs and message views), written as a stand-in because the module's own assembly can't be had.
namespace OwenAlta.Messages.CommandResults;

/// <summary>The shell's answer to OpenComponentEditorTabCommand; it comes once the tab is open.</summary>
public sealed class OpenComponentEditorTabResult;
