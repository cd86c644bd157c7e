// ProjectTree message contract: a Modbus slave device component.
using UniformResourceName;

namespace ProjectTree.Messages;

public sealed class ModbusSlaveDeviceComponent : ProjectComponent
{
    /// <summary>
    /// Holds only the identity, the two names and the plug-in URN. Unlike ModbusSlaveComponent, it
    /// carries no connectable components and no MaxCount.
    /// </summary>
    public ModbusSlaveDeviceComponent(Guid uniqueId, string name, string displayName, Urn pluginUrn) : base(uniqueId)
    {
        Name = name;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
}
