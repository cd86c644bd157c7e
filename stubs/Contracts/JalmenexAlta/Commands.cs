// Contract of the IDE's JalmenexAlta module (the IDE shell: project tree view, editor tabs, dialogs), written as a stand-in because the module's own assembly can't be had.
using JalmenexAlta.Messages.CommandResults;
using MessageBus;
using UniformResourceName;

namespace JalmenexAlta.Messages.Commands;

/// <summary>Greys out a component in the project tree, with a tool tip that says why.</summary>
public sealed class MarkComponentAsUnavailableCommand : Command
{
    public MarkComponentAsUnavailableCommand(Guid componentUId, string toolTipMessage, string toolTipTitle)
    {
        ComponentUId = componentUId;
        ToolTipMessage = toolTipMessage;
        ToolTipTitle = toolTipTitle;
    }

    public Guid ComponentUId { get; }
    public string ToolTipMessage { get; }
    public string ToolTipTitle { get; }
}

/// <summary>
/// Opens (or brings forward) the editor tab of the plug-in <see cref="PluginUrn"/> for a component;
/// <see cref="ResultChannel"/> is null when the sender does not wait for the tab.
/// </summary>
public sealed class OpenComponentEditorTabCommand : Command
{
    public OpenComponentEditorTabCommand(Urn pluginUrn, Guid componentUId)
    {
        PluginUrn = pluginUrn;
        ComponentUId = componentUId;
    }

    public OpenComponentEditorTabCommand(IMessageChannel<OpenComponentEditorTabResult> resultChannel, Urn pluginUrn,
        Guid componentUId) : this(pluginUrn, componentUId)
    {
        ResultChannel = resultChannel;
    }

    public IMessageChannel<OpenComponentEditorTabResult>? ResultChannel { get; }
    public Urn PluginUrn { get; }
    public Guid ComponentUId { get; }
}

/// <summary>Shows a notification that goes away by itself.</summary>
public sealed class ShowNotificationCommand : Command
{
    public ShowNotificationCommand(string message, string header)
    {
        Message = message;
        Header = header;
    }

    public string Message { get; }
    public string Header { get; }
}

public enum MessageIcon
{
    Error,
    Warning,
}

/// <summary>Shows a message in a view the user has to close.</summary>
public sealed class ShowMessageViewCommand : Command
{
    public ShowMessageViewCommand(string message, MessageIcon icon, string header)
    {
        Message = message;
        Icon = icon;
        Header = header;
    }

    public string Message { get; }
    public MessageIcon Icon { get; }
    public string Header { get; }
}

/// <summary>Shows, in the project tree, the error of a program link of a task.</summary>
public sealed class UpdateProgramLinkErrorCommand : Command
{
    public UpdateProgramLinkErrorCommand(Guid taskComponentUId, int programExecutionOrder, string errorMessage,
        string errorTitle, string programName, string image)
    {
        TaskComponentUId = taskComponentUId;
        ProgramExecutionOrder = programExecutionOrder;
        ErrorMessage = errorMessage;
        ErrorTitle = errorTitle;
        ProgramName = programName;
        Image = image;
    }

    public Guid TaskComponentUId { get; }
    public int ProgramExecutionOrder { get; }
    public string ErrorMessage { get; }
    public string ErrorTitle { get; }
    public string ProgramName { get; }
    public string Image { get; }
}

/// <summary>Sets or clears the error mark of a component in the project tree.</summary>
public sealed class UpdateProjectComponentErrorCommand : Command
{
    private UpdateProjectComponentErrorCommand(Guid componentUId, bool hasError)
    {
        ComponentUId = componentUId;
        HasError = hasError;
    }

    public Guid ComponentUId { get; }
    public bool HasError { get; }

    public static UpdateProjectComponentErrorCommand WithError(Guid componentUId) => new(componentUId, true);

    public static UpdateProjectComponentErrorCommand AsFixed(Guid componentUId) => new(componentUId, false);
}
