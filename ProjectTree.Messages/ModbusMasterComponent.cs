// ProjectTree message contract: a Modbus master component with the components that may be attached to it.
using System.Collections.Immutable;
using UniformResourceName;

namespace ProjectTree.Messages;

public sealed class ModbusMasterComponent : ProjectComponent
{
    public ModbusMasterComponent(Guid uniqueId, string name, string displayName, Urn pluginUrn,
        ImmutableArray<ConnectableComponent> connectableComponents, int? maxCount) : base(uniqueId)
    {
        Name = name;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
        ConnectableComponents = connectableComponents;
        MaxCount = maxCount;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
    public ImmutableArray<ConnectableComponent> ConnectableComponents { get; }
    public int? MaxCount { get; }
}
