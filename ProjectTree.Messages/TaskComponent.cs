// ProjectTree message contract: a cyclic task component of the project tree.
using System.Collections.Immutable;
using UniformResourceName;

namespace ProjectTree.Messages;

public sealed class TaskComponent : ProjectComponent
{
    /// <summary>A task described by its component files; it names no task manager.</summary>
    public TaskComponent(Guid uniqueId, string componentName, string displayName, Urn pluginUrn,
        ImmutableArray<string> fileNames) : base(uniqueId)
    {
        Name = componentName;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
        FileNames = fileNames;
    }

    /// <summary>A task opened under its task manager; its files are not listed.</summary>
    public TaskComponent(Guid uniqueId, string instanceName, string displayName, Urn pluginUrn, Guid taskManagerUId,
        int? maxConnectableComponentsCount) : base(uniqueId)
    {
        Name = instanceName;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
        FileNames = ImmutableArray<string>.Empty;
        TaskManagerUId = taskManagerUId;
        MaxConnectableComponentsCount = maxConnectableComponentsCount;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
    public ImmutableArray<string> FileNames { get; }
    public Guid? TaskManagerUId { get; }
    public int? MaxConnectableComponentsCount { get; }
}
