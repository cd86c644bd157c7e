// Contract of the IDE's PluginsBridge module (the bridge to the component editor plug-ins), written as a stand-in because the module's own assembly can't be had.
using System.Collections.Immutable;
using MessageBus;
using MessageBus.MessageHeaders;
using PluginsBridge.Messages.CommandResults;
using UniformResourceName;

namespace PluginsBridge.Messages.Commands;

/// <summary>
/// Asks the plug-in <see cref="PluginUrn"/> to create a new component in the project folder;
/// <see cref="Children"/> is the part of the device target the component is created for.
/// </summary>
public sealed class CreateComponentCommand : Command
{
    public CreateComponentCommand(
        ReturnAddressHeader<CreateComponentResult> replyAddress,
        Urn pluginUrn,
        string newComponentInstanceName,
        Guid newComponentUId,
        string projectPath,
        IImmutableList<TargetComponent> children)
    {
        Header = replyAddress;
        PluginUrn = pluginUrn;
        NewComponentInstanceName = newComponentInstanceName;
        NewComponentUId = newComponentUId;
        ProjectPath = projectPath;
        Children = children;
    }

    public ReturnAddressHeader<CreateComponentResult> Header { get; }
    public Urn PluginUrn { get; }
    public string NewComponentInstanceName { get; }
    public Guid NewComponentUId { get; }
    public string ProjectPath { get; }
    public IImmutableList<TargetComponent> Children { get; }
}

/// <summary>Asks the plug-in to create a component from files that already exist.</summary>
public sealed class CreateComponentByFileNamesCommand : Command
{
    public CreateComponentByFileNamesCommand(
        ReturnAddressHeader<CreateComponentByFileNamesResult> header,
        Urn pluginUrn,
        Guid componentUId,
        ImmutableArray<string> fileNames)
    {
        Header = header;
        PluginUrn = pluginUrn;
        ComponentUId = componentUId;
        FileNames = fileNames;
    }

    public ReturnAddressHeader<CreateComponentByFileNamesResult> Header { get; }
    public Urn PluginUrn { get; }
    public Guid ComponentUId { get; }
    public ImmutableArray<string> FileNames { get; }
}

/// <summary>Asks the plug-in <see cref="PluginUrn"/> to take <see cref="Child"/> under its component <see cref="ParentComponentUId"/>.</summary>
public sealed class AddChildComponentCommand : Command
{
    public AddChildComponentCommand(
        ReturnAddressHeader<AddChildComponentResult> header,
        Guid parentComponentUId,
        ProjectComponent child,
        Urn pluginUrn)
    {
        Header = header;
        ParentComponentUId = parentComponentUId;
        Child = child;
        PluginUrn = pluginUrn;
    }

    public ReturnAddressHeader<AddChildComponentResult> Header { get; }
    public Guid ParentComponentUId { get; }
    public ProjectComponent Child { get; }
    public Urn PluginUrn { get; }
}

/// <summary>Asks the plug-in to open a saved component from its files.</summary>
public sealed class OpenComponentFromFileCommand : Command
{
    public OpenComponentFromFileCommand(
        ReturnAddressHeader<OpenComponentFromFileResult> header,
        ImmutableArray<string> fileNames,
        Urn pluginUrn,
        Guid componentUId,
        TargetComponent targetComponent)
    {
        Header = header;
        FileNames = fileNames;
        PluginUrn = pluginUrn;
        ComponentUId = componentUId;
        TargetComponent = targetComponent;
    }

    public ReturnAddressHeader<OpenComponentFromFileResult> Header { get; }
    public ImmutableArray<string> FileNames { get; }
    public Urn PluginUrn { get; }
    public Guid ComponentUId { get; }
    public TargetComponent TargetComponent { get; }
}

/// <summary>Asks the plug-in to check an opened component.</summary>
public sealed class VerifyComponentCommand : Command
{
    public VerifyComponentCommand(ReturnAddressHeader<VerifyComponentResult> header, Guid componentUId, Urn pluginUrn)
    {
        Header = header;
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
    }

    public ReturnAddressHeader<VerifyComponentResult> Header { get; }
    public Guid ComponentUId { get; }
    public Urn PluginUrn { get; }
}

/// <summary>Asks the plug-in to remove a component and its files.</summary>
public sealed class RemoveComponentCommand : Command
{
    public RemoveComponentCommand(Guid componentUId, ReturnAddressHeader<RemoveComponentResult> header, Urn pluginUrn)
    {
        ComponentUId = componentUId;
        Header = header;
        PluginUrn = pluginUrn;
    }

    public Guid ComponentUId { get; }
    public ReturnAddressHeader<RemoveComponentResult> Header { get; }
    public Urn PluginUrn { get; }
}

/// <summary>Asks the plug-in to rename a component; the plug-in renames its files too.</summary>
public sealed class RenameComponentCommand : Command
{
    public RenameComponentCommand(ReturnAddressHeader<RenameComponentResult> header, Guid componentUId, Urn pluginUrn, string newName)
    {
        Header = header;
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
        NewName = newName;
    }

    public ReturnAddressHeader<RenameComponentResult> Header { get; }
    public Guid ComponentUId { get; }
    public Urn PluginUrn { get; }
    public string NewName { get; }
}

/// <summary>
/// Asks the plug-in to give a component the name <see cref="NewName"/>; unlike a rename, its files
/// keep their names.
/// </summary>
public sealed class SyncComponentNameCommand : Command
{
    public SyncComponentNameCommand(ReturnAddressHeader<SyncComponentNameResult> header, Guid componentUId, Urn pluginUrn, string newName)
    {
        Header = header;
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
        NewName = newName;
    }

    public ReturnAddressHeader<SyncComponentNameResult> Header { get; }
    public Guid ComponentUId { get; }
    public Urn PluginUrn { get; }
    public string NewName { get; }
}

/// <summary>
/// Asks the task editor to link the programs <see cref="ProgramNames"/> to the task at the
/// matching places of <see cref="ProgramExecutionOrders"/>.
/// </summary>
public sealed class LinkProgramsToTaskCommand : Command
{
    public LinkProgramsToTaskCommand(
        ReturnAddressHeader<LinkProgramsToTaskResult> ReturnHeader,
        Guid taskComponentUId,
        ImmutableArray<int> programExecutionOrders,
        Urn pluginUrn,
        ImmutableArray<string> programNames)
    {
        Header = ReturnHeader;
        TaskComponentUId = taskComponentUId;
        ProgramExecutionOrders = programExecutionOrders;
        PluginUrn = pluginUrn;
        ProgramNames = programNames;
    }

    public ReturnAddressHeader<LinkProgramsToTaskResult> Header { get; }
    public Guid TaskComponentUId { get; }
    public ImmutableArray<int> ProgramExecutionOrders { get; }
    public Urn PluginUrn { get; }
    public ImmutableArray<string> ProgramNames { get; }
}

/// <summary>Asks the task editor to remove one program link from the task.</summary>
public sealed class UnlinkProgramFromTaskCommand : Command
{
    public UnlinkProgramFromTaskCommand(
        ReturnAddressHeader<UnlinkProgramFromTaskResult> header,
        Guid taskComponentUId,
        int programExecutionOrder,
        Urn pluginUrn,
        string programName)
    {
        Header = header;
        TaskComponentUId = taskComponentUId;
        ProgramExecutionOrder = programExecutionOrder;
        PluginUrn = pluginUrn;
        ProgramName = programName;
    }

    public ReturnAddressHeader<UnlinkProgramFromTaskResult> Header { get; }
    public Guid TaskComponentUId { get; }
    public int ProgramExecutionOrder { get; }
    public Urn PluginUrn { get; }
    public string ProgramName { get; }
}

/// <summary>Asks every plug-in to forget the components of the project open before.</summary>
public sealed class ResetPluginsCommand : Command
{
    public ResetPluginsCommand(ReturnAddressHeader<ResetPluginResult> header)
    {
        Header = header;
    }

    public ReturnAddressHeader<ResetPluginResult> Header { get; }
}

/// <summary>Asks the plug-in to rename a component's file after the component's name.</summary>
public sealed class ChangeFileNameByComponentNameCommand : Command
{
    public ChangeFileNameByComponentNameCommand(
        IMessageChannel<ChangeFileNameByComponentNameResult> resultChannel,
        Guid componentUId,
        Urn pluginUrn)
    {
        ResultChannel = resultChannel;
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
    }

    public IMessageChannel<ChangeFileNameByComponentNameResult> ResultChannel { get; }
    public Guid ComponentUId { get; }
    public Urn PluginUrn { get; }
}

/// <summary>Asks the plug-in to drop the unsaved changes of a component.</summary>
public sealed class RollbackComponentChangesCommand : Command
{
    public RollbackComponentChangesCommand(
        IMessageChannel<RollbackComponentChangesResult> resultChannel,
        Guid componentUId,
        Urn pluginUrn)
    {
        ResultChannel = resultChannel;
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
    }

    public IMessageChannel<RollbackComponentChangesResult> ResultChannel { get; }
    public Guid ComponentUId { get; }
    public Urn PluginUrn { get; }
}

/// <summary>
/// Asks the plug-in of a Modbus slave device to take over the tags <see cref="TagMap"/> of the
/// configurator device <see cref="ConfiguratorDeviceUId"/>.
/// </summary>
public sealed class LinkToDeviceCommand : Command
{
    public LinkToDeviceCommand(
        ReturnAddressHeader<LinkToDeviceResult> header,
        string tagMap,
        Guid slaveDeviceComponentUId,
        Guid configuratorDeviceUId,
        Urn pluginUrn)
    {
        Header = header;
        TagMap = tagMap;
        SlaveDeviceComponentUId = slaveDeviceComponentUId;
        ConfiguratorDeviceUId = configuratorDeviceUId;
        PluginUrn = pluginUrn;
    }

    public ReturnAddressHeader<LinkToDeviceResult> Header { get; }
    public string TagMap { get; }
    public Guid SlaveDeviceComponentUId { get; }
    public Guid ConfiguratorDeviceUId { get; }
    public Urn PluginUrn { get; }
}
