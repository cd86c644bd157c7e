// ProjectTree message contract: a TCP server interface of a Modbus slave.
using UniformResourceName;

namespace ProjectTree.Messages;

public sealed class TcpServerComponent : ProjectComponent
{
    public TcpServerComponent(Guid uniqueId, string name, string displayName, Urn pluginUrn) : base(uniqueId)
    {
        Name = name;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
}
