// ProjectTree message contract: a UART interface of a Modbus slave.
using UniformResourceName;

namespace ProjectTree.Messages;

public sealed class UartComponent : ProjectComponent
{
    public UartComponent(Guid uniqueId, string name, string displayName, Urn pluginUrn) : base(uniqueId)
    {
        Name = name;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
}
