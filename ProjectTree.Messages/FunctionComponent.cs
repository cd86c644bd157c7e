// ProjectTree message contract: a function (POU) component of the project tree.
using System.Collections.Immutable;
using UniformResourceName;

namespace ProjectTree.Messages;

public sealed class FunctionComponent : ProjectComponent
{
    /// <summary>
    /// ComponentName and InstanceName are kept as separate values, and fileNames is stored as
    /// given. The base class keeps uniqueId.
    /// </summary>
    public FunctionComponent(Guid uniqueId, string componentName, string instanceName, string displayName, Urn pluginUrn,
        ImmutableArray<string> fileNames) : base(uniqueId)
    {
        ComponentName = componentName;
        InstanceName = instanceName;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
        FileNames = fileNames;
    }

    public string ComponentName { get; }
    /// <summary>
    /// PouComponentAddedEvent takes this value, not ComponentName, as its Name and DisplayName as
    /// its DisplayName.
    /// </summary>
    public string InstanceName { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
    /// <summary>
    /// FileNames is not passed on when a PouComponentAddedEvent is built from this component.
    /// </summary>
    public ImmutableArray<string> FileNames { get; }
}
