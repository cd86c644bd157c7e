// Contract of the IDE's JalmenexAlta module (the IDE shell: project tree view, editor tabs, dialogs), written as a stand-in because the module's own assembly can't be had.
namespace JalmenexAlta.Messages.CommandResults;

/// <summary>The shell's answer to OpenComponentEditorTabCommand; it comes once the tab is open.</summary>
public sealed class OpenComponentEditorTabResult;
