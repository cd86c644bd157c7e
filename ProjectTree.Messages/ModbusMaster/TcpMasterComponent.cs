// ProjectTree message contract: a Modbus TCP master with the components that may be attached to it.
using System.Collections.Immutable;
using UniformResourceName;

namespace ProjectTree.Messages.ModbusMaster;

public sealed class TcpMasterComponent : ProjectComponent
{
    public TcpMasterComponent(Guid uniqueId, string name, string displayName, Urn pluginUrn,
        ImmutableArray<ConnectableComponent> connectableComponents) : base(uniqueId)
    {
        Name = name;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
        ConnectableComponents = connectableComponents;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
    public ImmutableArray<ConnectableComponent> ConnectableComponents { get; }
}
