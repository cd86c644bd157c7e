/*
 * Command pairing a device component id with a Modbus master component; the constructor stores
 * both values as given, with no null or empty-id checks.
 */
using AgentModel;
using System;
using JalmenexAlta.Messages;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddModbusMaster : AggregateCommand
{
    internal Guid DeviceComponentUId { get; } 
    internal ModbusMasterComponent AddingComponent { get; }

    public AddModbusMaster(Guid deviceComponentUId, ModbusMasterComponent addingComponent)
    {
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
    }
}
