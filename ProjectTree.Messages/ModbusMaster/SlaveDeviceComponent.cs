// ProjectTree message contract: a slave device polled by a Modbus TCP master.
using UniformResourceName;

namespace ProjectTree.Messages.ModbusMaster;

public sealed class SlaveDeviceComponent : ProjectComponent
{
    public SlaveDeviceComponent(Guid uniqueId, string name, string displayName, Urn pluginUrn) : base(uniqueId)
    {
        Name = name;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
}
