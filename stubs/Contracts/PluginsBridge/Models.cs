// Contract of the IDE's PluginsBridge module (the bridge to the component editor plug-ins), written as a stand-in because the module's own assembly can't be had.
using System.Collections.Immutable;
using FunctionalProgramming;
using UniformResourceName;

namespace PluginsBridge.Messages;

/// <summary>
/// A project component as the editor plug-ins know it. The plug-in URN travels with it where the
/// sender knows it (the components handed to the builder); a component that a plug-in returns, or
/// that is handed to its parent's plug-in, carries only its UId.
/// </summary>
public class ProjectComponent
{
    public ProjectComponent(Guid uniqueId, Urn pluginUrn)
    {
        UniqueId = uniqueId;
        PluginUrn = pluginUrn;
    }

    protected ProjectComponent(Guid uniqueId)
    {
        UniqueId = uniqueId;
    }

    public Guid UniqueId { get; }

    public Urn? PluginUrn { get; }
}

public sealed class ProgramComponent : ProjectComponent
{
    public ProgramComponent(Guid uniqueId, string name) : base(uniqueId)
    {
        Name = name;
    }

    public string Name { get; }
}

public sealed class FunctionComponent : ProjectComponent
{
    public FunctionComponent(Guid uniqueId, string name) : base(uniqueId)
    {
        Name = name;
    }

    public string Name { get; }
}

public sealed class FunctionBlockComponent : ProjectComponent
{
    public FunctionBlockComponent(Guid uniqueId, string name) : base(uniqueId)
    {
        Name = name;
    }

    public string Name { get; }
}

/// <summary>A cyclic task with the programs linked to it, in the task editor's order.</summary>
public sealed class CyclicTaskComponent : ProjectComponent
{
    public CyclicTaskComponent(Guid uniqueId, FList<ProgramLink> programLinks) : base(uniqueId)
    {
        ProgramLinks = programLinks;
    }

    public FList<ProgramLink> ProgramLinks { get; }
}

public sealed class ModbusMasterComponent(Guid uniqueId) : ProjectComponent(uniqueId);

public sealed class ModbusSlaveComponent(Guid uniqueId) : ProjectComponent(uniqueId);

public sealed class ModbusSlaveDeviceComponent(Guid uniqueId) : ProjectComponent(uniqueId);

public sealed class TcpServerComponent(Guid uniqueId) : ProjectComponent(uniqueId);

public sealed class UartComponent(Guid uniqueId) : ProjectComponent(uniqueId);

/// <summary>A program linked to a cyclic task at the given place of its execution order.</summary>
public sealed class ProgramLink
{
    public ProgramLink(string programName, int order)
    {
        ProgramName = programName;
        Order = order;
    }

    public string ProgramName { get; }

    public int Order { get; }
}

/// <summary>
/// A component of the device target, by its content source, with the components that its
/// connectors hold, so that a plug-in sees the part of the target its component lives in.
/// </summary>
public sealed class TargetComponent
{
    public TargetComponent(string contentSource, IEnumerable<TargetComponent> children)
    {
        ContentSource = contentSource;
        Children = [.. children];
    }

    public string ContentSource { get; }

    public ImmutableArray<TargetComponent> Children { get; }
}
