/*
 * Stands in for the IDE's shell: the JalmenexAlta and OwenAlta modules (project tree view, editor
 * tabs, message views, notifications) and the BrariTix footer. It shows nothing; it writes what it
 * would show to the log. It keeps which components have an editor tab open, so opening a tab
 * twice brings the first forward, and answers a tab request once the tab is open.
 */
using BrariTix.Messages.Commands;
using Ja = JalmenexAlta.Messages.Commands;
using Oa = OwenAlta.Messages.Commands;

namespace Modules;

public sealed class Shell : StandInEndPoint
{
    private readonly HashSet<Guid> _openTabs = [];

    public Shell(TextWriter? log)
        : base("shell", log, "JalmenexAlta.Messages.Commands", "OwenAlta.Messages.Commands", "BrariTix.Messages.Commands")
    {
        RegisterCommandHandler<Ja.OpenComponentEditorTabCommand>(c => OpenTab(c.ComponentUId, c.PluginUrn.ToString(),
            () => c.ResultChannel?.Send(new JalmenexAlta.Messages.CommandResults.OpenComponentEditorTabResult()) ?? Task.CompletedTask));
        RegisterCommandHandler<Oa.OpenComponentEditorTabCommand>(c => OpenTab(c.ComponentUId, c.PluginUrn.ToString(),
            () => c.ResultChannel.Send(new OwenAlta.Messages.CommandResults.OpenComponentEditorTabResult())));
        RegisterCommandHandler<Ja.MarkComponentAsUnavailableCommand>(c =>
            Show($"{c.ComponentUId} greyed out: {c.ToolTipTitle} - {c.ToolTipMessage}"));
        RegisterCommandHandler<Ja.ShowNotificationCommand>(c => Show($"notification \"{c.Header}\": {c.Message}"));
        RegisterCommandHandler<Ja.ShowMessageViewCommand>(c => Show($"message view ({c.Icon}) \"{c.Header}\": {c.Message}"));
        RegisterCommandHandler<Oa.ShowMessageViewCommand>(c => Show($"message view{(c.Icon is { } icon ? $" ({icon})" : "")}: {c.Message}"));
        RegisterCommandHandler<Ja.UpdateProgramLinkErrorCommand>(c =>
            Show($"link {c.ProgramExecutionOrder} ({c.ProgramName}) of task {c.TaskComponentUId}: {c.ErrorTitle} - {c.ErrorMessage}"));
        RegisterCommandHandler<Ja.UpdateProjectComponentErrorCommand>(c =>
            Show($"{c.ComponentUId} {(c.HasError ? "marked with an error" : "error mark cleared")}"));
        RegisterCommandHandler<AddMessageToFooter>(c => Show($"footer{(c.Error is null ? "" : " (error)")}: {c.Text}"));
        RegisterCommandHandler<ShowNotificationCommand>(c => Show($"notification \"{c.Header}\": {c.Message}"));
    }

    /// <summary>The components whose editor tab is open.</summary>
    public IReadOnlyCollection<Guid> OpenTabs
    {
        get
        {
            lock (Gate)
                return _openTabs.ToArray();
        }
    }

    private Task OpenTab(Guid componentUId, string editor, Func<Task> answer)
    {
        bool opened;
        lock (Gate)
            opened = _openTabs.Add(componentUId);
        Print($"{(opened ? "opens" : "brings forward")} the {editor} tab of {componentUId}");
        return answer();
    }

    private Task Show(string line)
    {
        Print(line);
        return Task.CompletedTask;
    }
}
