/*
 * Command pairing a device component id with a Modbus slave component; the constructor stores both
 * values as given, with no null or empty-id checks.
 */
using AgentModel;
using System;
using JalmenexAlta.Messages;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddModbusSlave : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }
    internal ModbusSlaveComponent AddingComponent { get; }

    public AddModbusSlave(Guid deviceComponentUId, ModbusSlaveComponent addingComponent)
    {
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
    }
}
