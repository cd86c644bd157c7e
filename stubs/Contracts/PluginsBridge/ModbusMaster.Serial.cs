// Contract of the IDE's PluginsBridge module (the bridge to the component editor plug-ins), written as a stand-in because the module's own assembly can't be had.
namespace PluginsBridge.Messages.ModbusMaster.Serial;

/// <summary>A Modbus serial (RTU) master.</summary>
public sealed class MasterComponent(Guid uniqueId) : ProjectComponent(uniqueId);

/// <summary>A slave device that a Modbus serial master polls.</summary>
public sealed class SlaveComponent(Guid uniqueId) : ProjectComponent(uniqueId);

/// <summary>The UART port a Modbus serial master talks through.</summary>
public sealed class UartComponent(Guid uniqueId) : ProjectComponent(uniqueId);
