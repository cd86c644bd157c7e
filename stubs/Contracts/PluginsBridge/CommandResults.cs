// Contract of the IDE's PluginsBridge module (the bridge to the component editor plug-ins), written as a stand-in because the module's own assembly can't be had.
using System.Collections.Immutable;

namespace PluginsBridge.Messages.CommandResults;

/// <summary>
/// The plug-in's answer to CreateComponentCommand: the created component with its file names and
/// the connection groups its connectors offer, or, on failure, the UId of the component that
/// could not be created.
/// </summary>
public sealed class CreateComponentResult
{
    private readonly ProjectComponent? _component;
    private readonly ImmutableArray<string> _fileNames;
    private readonly ImmutableArray<string> _connectionGroups;
    private readonly Guid _componentUId;

    private CreateComponentResult(ProjectComponent? component, ImmutableArray<string> fileNames,
        ImmutableArray<string> connectionGroups, Guid componentUId)
    {
        _component = component;
        _fileNames = fileNames;
        _connectionGroups = connectionGroups;
        _componentUId = componentUId;
    }

    public static CreateComponentResult AsSuccess(ProjectComponent component, ImmutableArray<string> fileNames,
        ImmutableArray<string> connectionGroups) =>
        new(component, fileNames, connectionGroups, component.UniqueId);

    public static CreateComponentResult AsFailure(Guid componentUId) =>
        new(null, ImmutableArray<string>.Empty, ImmutableArray<string>.Empty, componentUId);

    public Task Handle(Func<ProjectComponent, ImmutableArray<string>, ImmutableArray<string>, Task> onSuccess,
        Func<Guid, Task> onFailure) =>
        _component is { } component ? onSuccess(component, _fileNames, _connectionGroups) : onFailure(_componentUId);

    /// <summary>The same without the connection groups.</summary>
    public Task Handle(Func<ProjectComponent, ImmutableArray<string>, Task> onSuccess, Func<Guid, Task> onFailure) =>
        Handle((component, fileNames, _) => onSuccess(component, fileNames), onFailure);
}

public sealed class CreateComponentByFileNamesResult
{
    private CreateComponentByFileNamesResult(bool isFailure) => IsFailure = isFailure;

    public bool IsFailure { get; }

    public static CreateComponentByFileNamesResult AsSuccess() => new(false);
    public static CreateComponentByFileNamesResult AsFailure() => new(true);
}

public sealed class AddChildComponentResult
{
    private AddChildComponentResult(bool isFailure) => IsFailure = isFailure;

    public bool IsFailure { get; }

    public static AddChildComponentResult AsSuccess() => new(false);
    public static AddChildComponentResult AsFailure() => new(true);
}

/// <summary>
/// The plug-in's answer to OpenComponentFromFileCommand: the opened component with the connection
/// groups its connectors offer, or, on failure, the UId of the component that could not be opened.
/// </summary>
public sealed class OpenComponentFromFileResult
{
    private readonly ProjectComponent? _component;
    private readonly ImmutableArray<string> _connectionGroups;
    private readonly Guid _componentUId;

    private OpenComponentFromFileResult(ProjectComponent? component, ImmutableArray<string> connectionGroups, Guid componentUId)
    {
        _component = component;
        _connectionGroups = connectionGroups;
        _componentUId = componentUId;
    }

    public static OpenComponentFromFileResult AsSuccess(ProjectComponent component, ImmutableArray<string> connectionGroups) =>
        new(component, connectionGroups, component.UniqueId);

    public static OpenComponentFromFileResult AsFailure(Guid componentUId) =>
        new(null, ImmutableArray<string>.Empty, componentUId);

    public Task Handle(Func<ProjectComponent, ImmutableArray<string>, Task> onSuccess, Func<Guid, Task> onFailure) =>
        _component is { } component ? onSuccess(component, _connectionGroups) : onFailure(_componentUId);

    /// <summary>The same without the connection groups.</summary>
    public Task Handle(Func<ProjectComponent, Task> onSuccess, Func<Guid, Task> onFailure) =>
        Handle((component, _) => onSuccess(component), onFailure);
}

/// <summary>The plug-in's answer to VerifyComponentCommand; it comes once the check is done.</summary>
public sealed class VerifyComponentResult;

public sealed class RemoveComponentResult
{
    private RemoveComponentResult(bool isFailure) => IsFailure = isFailure;

    public bool IsFailure { get; }

    public static RemoveComponentResult AsSuccess() => new(false);
    public static RemoveComponentResult AsFailure() => new(true);
}

/// <summary>The plug-in's answer to RenameComponentCommand: the component's new name and file names.</summary>
public sealed class RenameComponentResult
{
    private RenameComponentResult(bool isFailure, Guid componentUId, string name, ImmutableArray<string> fileNames,
        bool hasUnsavedChanges)
    {
        IsFailure = isFailure;
        ComponentUId = componentUId;
        Name = name;
        FileNames = fileNames;
        HasUnsavedChanges = hasUnsavedChanges;
    }

    public bool IsFailure { get; }
    public Guid ComponentUId { get; }
    public string Name { get; }
    public ImmutableArray<string> FileNames { get; }

    /// <summary>True when the editor held changes of the component that are not in its files yet.</summary>
    public bool HasUnsavedChanges { get; }

    public static RenameComponentResult AsSuccess(Guid componentUId, string name, ImmutableArray<string> fileNames,
        bool hasUnsavedChanges) =>
        new(false, componentUId, name, fileNames, hasUnsavedChanges);

    public static RenameComponentResult AsFailure(Guid componentUId) =>
        new(true, componentUId, string.Empty, ImmutableArray<string>.Empty, false);
}

public sealed class SyncComponentNameResult
{
    private SyncComponentNameResult(bool isFailure) => IsFailure = isFailure;

    public bool IsFailure { get; }

    public static SyncComponentNameResult AsSuccess() => new(false);
    public static SyncComponentNameResult AsFailure() => new(true);
}

/// <summary>The task editor's answer to LinkProgramsToTaskCommand: the links it made.</summary>
public sealed class LinkProgramsToTaskResult
{
    private LinkProgramsToTaskResult(bool isFailure, Guid taskComponentUId, ImmutableArray<int> programsExecutionOrder,
        ImmutableArray<string> programNames)
    {
        IsFailure = isFailure;
        TaskComponentUId = taskComponentUId;
        ProgramsExecutionOrder = programsExecutionOrder;
        ProgramNames = programNames;
    }

    public bool IsFailure { get; }
    public Guid TaskComponentUId { get; }
    public ImmutableArray<int> ProgramsExecutionOrder { get; }
    public ImmutableArray<string> ProgramNames { get; }

    public static LinkProgramsToTaskResult AsSuccess(Guid taskComponentUId, ImmutableArray<int> programsExecutionOrder,
        ImmutableArray<string> programNames) =>
        new(false, taskComponentUId, programsExecutionOrder, programNames);

    public static LinkProgramsToTaskResult AsFailure(Guid taskComponentUId) =>
        new(true, taskComponentUId, ImmutableArray<int>.Empty, ImmutableArray<string>.Empty);
}

public sealed class UnlinkProgramFromTaskResult
{
    private UnlinkProgramFromTaskResult(bool isFailure) => IsFailure = isFailure;

    public bool IsFailure { get; }

    public static UnlinkProgramFromTaskResult AsSuccess() => new(false);
    public static UnlinkProgramFromTaskResult AsFailure() => new(true);
}

public sealed class ResetPluginResult
{
    private ResetPluginResult(bool isFailure) => IsFailure = isFailure;

    public bool IsFailure { get; }

    public static ResetPluginResult AsSuccess() => new(false);
    public static ResetPluginResult AsFailure() => new(true);
}

/// <summary>The plug-in's answer to ChangeFileNameByComponentNameCommand: the component's new file name.</summary>
public sealed class ChangeFileNameByComponentNameResult
{
    private readonly Guid _componentUId;
    private readonly string? _newFileName;

    private ChangeFileNameByComponentNameResult(Guid componentUId, string? newFileName)
    {
        _componentUId = componentUId;
        _newFileName = newFileName;
    }

    public static ChangeFileNameByComponentNameResult AsSuccess(Guid componentUId, string newFileName) =>
        new(componentUId, newFileName);

    public static ChangeFileNameByComponentNameResult AsFailure(Guid componentUId) => new(componentUId, null);

    public Task Handle(Func<Guid, string, Task> onSuccess, Func<Task> onFailure) =>
        _newFileName is { } newFileName ? onSuccess(_componentUId, newFileName) : onFailure();
}

/// <summary>The plug-in's answer to RollbackComponentChangesCommand: the component as its files hold it.</summary>
public sealed class RollbackComponentChangesResult
{
    private readonly ProjectComponent? _component;

    private RollbackComponentChangesResult(ProjectComponent? component) => _component = component;

    public static RollbackComponentChangesResult AsSuccess(ProjectComponent component) => new(component);

    public static RollbackComponentChangesResult AsFailure() => new(null);

    public Task Handle(Func<ProjectComponent, Task> onSuccess, Func<Task> onFailure) =>
        _component is { } component ? onSuccess(component) : onFailure();
}

public sealed class LinkToDeviceResult
{
    private LinkToDeviceResult(bool isFailure) => IsFailure = isFailure;

    public bool IsFailure { get; }

    public static LinkToDeviceResult AsSuccess() => new(false);
    public static LinkToDeviceResult AsFailure() => new(true);
}
