// Contract of the IDE's PluginsBridge module (the bridge to the component editor plug-ins), written as a stand-in because the module's own assembly can't be had.
namespace PluginsBridge.Messages.ModbusMaster.Tcp;

/// <summary>A Modbus TCP master.</summary>
public sealed class MasterComponent(Guid uniqueId) : ProjectComponent(uniqueId);

/// <summary>A slave device that a Modbus TCP master polls.</summary>
public sealed class SlaveComponent(Guid uniqueId) : ProjectComponent(uniqueId);
