// Contract of the IDE's PluginsBridge module (the bridge to the component editor plug-ins), written as a stand-in because the module's own assembly can't be had.
using System.Collections.Immutable;
using MessageBus;

namespace PluginsBridge.Messages.Events;

/// <summary>The task editor found the program of a link again.</summary>
public sealed class ProgramLinkBecomeValidEvent : Event
{
    public ProgramLinkBecomeValidEvent(Guid taskComponentUId, int order, string programName, string image)
    {
        TaskComponentUId = taskComponentUId;
        Order = order;
        ProgramName = programName;
        Image = image;
    }

    public Guid TaskComponentUId { get; }
    public int Order { get; }
    public string ProgramName { get; }
    public string Image { get; }
}

/// <summary>The task editor found a link whose program can't be run, with the error to show.</summary>
public sealed class ProgramLinkBecameInvalidEvent : Event
{
    public ProgramLinkBecameInvalidEvent(Guid taskComponentUId, int programExecutionOrder, string errorMessage,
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

public sealed class ComponentErrorDetectedEvent : Event
{
    public ComponentErrorDetectedEvent(Guid componentUId) => ComponentUId = componentUId;

    public Guid ComponentUId { get; }
}

public sealed class ComponentErrorFixedEvent : Event
{
    public ComponentErrorFixedEvent(Guid componentUId) => ComponentUId = componentUId;

    public Guid ComponentUId { get; }
}

public sealed class ComponentBecameUnavailableEvent : Event
{
    public ComponentBecameUnavailableEvent(Guid componentUId) => ComponentUId = componentUId;

    public Guid ComponentUId { get; }
}

/// <summary>A component's name and the name of its file no longer match.</summary>
public sealed class NameMismatchWithFileNameDetectedEvent : Event
{
    public NameMismatchWithFileNameDetectedEvent(Guid componentUId, string componentName, string fileName)
    {
        ComponentUId = componentUId;
        ComponentName = componentName;
        FileName = fileName;
    }

    public Guid ComponentUId { get; }
    public string ComponentName { get; }
    public string FileName { get; }
}

public sealed class NameMismatchWithFileNameFixedEvent : Event
{
    public NameMismatchWithFileNameFixedEvent(Guid componentUId) => ComponentUId = componentUId;

    public Guid ComponentUId { get; }
}

/// <summary>The user linked programs to a task in the task editor.</summary>
public sealed class ProgramsLinkedToTaskEvent : Event
{
    public ProgramsLinkedToTaskEvent(Guid taskComponentUId, ImmutableArray<int> programExecutionOrders,
        ImmutableArray<string> programNames)
    {
        TaskComponentUId = taskComponentUId;
        ProgramExecutionOrders = programExecutionOrders;
        ProgramNames = programNames;
    }

    public Guid TaskComponentUId { get; }
    public ImmutableArray<int> ProgramExecutionOrders { get; }
    public ImmutableArray<string> ProgramNames { get; }
}

/// <summary>The user removed a program link in the task editor.</summary>
public sealed class ProgramUnlinkedFromTaskEvent : Event
{
    public ProgramUnlinkedFromTaskEvent(Guid taskComponentUId, int programExecutionOrder, string programName)
    {
        TaskComponentUId = taskComponentUId;
        ProgramExecutionOrder = programExecutionOrder;
        ProgramName = programName;
    }

    public Guid TaskComponentUId { get; }
    public int ProgramExecutionOrder { get; }
    public string ProgramName { get; }
}

/// <summary>The user moved a program link to another place of the task's execution order.</summary>
public sealed class ProgramLinkOrderChangedEvent : Event
{
    public ProgramLinkOrderChangedEvent(Guid taskComponentUId, string programName, int oldOrder, int newOrder)
    {
        TaskComponentUId = taskComponentUId;
        ProgramName = programName;
        OldOrder = oldOrder;
        NewOrder = newOrder;
    }

    public Guid TaskComponentUId { get; }
    public string ProgramName { get; }
    public int OldOrder { get; }
    public int NewOrder { get; }
}

/// <summary>The user applied the settings of the connection to the device.</summary>
public sealed class ConnectionSettingsAppliedEvent : Event
{
    public ConnectionSettingsAppliedEvent(string login, string password, string ipAddress, string port,
        Guid connectionSettingsComponentUId)
    {
        Login = login;
        Password = password;
        IpAddress = ipAddress;
        Port = port;
        ConnectionSettingsComponentUId = connectionSettingsComponentUId;
    }

    public string Login { get; }
    public string Password { get; }
    public string IpAddress { get; }
    public string Port { get; }
    public Guid ConnectionSettingsComponentUId { get; }
}
