// ProjectTree message contract: the UART a Modbus serial master talks through.
using UniformResourceName;

namespace ProjectTree.Messages.ModbusMaster;

public sealed class SerialUartComponent : ProjectComponent
{
    public SerialUartComponent(Guid uniqueId, string name, string displayName, Urn pluginUrn) : base(uniqueId)
    {
        Name = name;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
}
