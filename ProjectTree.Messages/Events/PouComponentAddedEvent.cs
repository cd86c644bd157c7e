// ProjectTree message contract: the event that a POU component (program, function, function block) has been added.
using MessageBus;
using UniformResourceName;

namespace ProjectTree.Messages.Events;

public sealed class PouComponentAddedEvent : Event
{
    /// <summary>
    /// The three component-specific constructors all chain here, so how the five values are stored
    /// is decided in this one place.
    /// </summary>
    public PouComponentAddedEvent(Guid componentUId, PouType pouType, string name, string displayName, Urn pluginUrn)
    {
        ComponentUId = componentUId;
        PouType = pouType;
        Name = name;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
    }

    /// <summary>
    /// Builds the event from a program. Its InstanceName, not its ComponentName, becomes Name, and
    /// PouType is fixed to Program.
    /// </summary>
    public PouComponentAddedEvent(ProgramComponent program)
        : this(program.UniqueId, PouType.Program, program.InstanceName, program.DisplayName, program.PluginUrn)
    {
    }

    /// <summary>
    /// This is the same mapping for a function, with PouType fixed to Function.
    /// </summary>
    public PouComponentAddedEvent(FunctionComponent function)
        : this(function.UniqueId, PouType.Function, function.InstanceName, function.DisplayName, function.PluginUrn)
    {
    }

    /// <summary>
    /// This is the same mapping for a function block, with PouType fixed to FunctionBlock. The
    /// component's FileNames are not carried into the event.
    /// </summary>
    public PouComponentAddedEvent(FunctionBlockComponent functionBlock)
        : this(functionBlock.UniqueId, PouType.FunctionBlock, functionBlock.InstanceName, functionBlock.DisplayName, functionBlock.PluginUrn)
    {
    }

    public Guid ComponentUId { get; }
    public PouType PouType { get; }
    /// <summary>
    /// For events built from a component object, Name holds that component's InstanceName.
    /// </summary>
    public string Name { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
}
