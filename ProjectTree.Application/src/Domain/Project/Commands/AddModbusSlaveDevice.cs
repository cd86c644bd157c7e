/*
 * Command holding a device component id, a Modbus slave device component and the id of a Modbus
 * master. All three are stored unchecked, so whatever consumes the command must validate them.
 */
using AgentModel;
using JalmenexAlta.Messages;
using System;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddModbusSlaveDevice : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }
    internal ModbusSlaveDeviceComponent AddingComponent { get; }
    internal Guid ModbusMasterUId { get; }

    public AddModbusSlaveDevice(Guid deviceComponentUId, ModbusSlaveDeviceComponent addingComponent, Guid modbusMasterUId)
    {
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
        ModbusMasterUId = modbusMasterUId;
    }
}
