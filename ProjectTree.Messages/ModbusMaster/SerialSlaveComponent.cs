// ProjectTree message contract: a slave device polled by a Modbus serial master.
using UniformResourceName;

namespace ProjectTree.Messages.ModbusMaster;

public sealed class SerialSlaveComponent : ProjectComponent
{
    public SerialSlaveComponent(Guid uniqueId, string name, string displayName, Urn pluginUrn) : base(uniqueId)
    {
        Name = name;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
}
