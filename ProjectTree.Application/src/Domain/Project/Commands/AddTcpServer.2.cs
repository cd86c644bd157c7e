/*
 * Command holding a TCP server interface plus the ids of a device component and a Modbus slave.
 * The constructor takes the interface first and the two ids after it, so callers must pass them in
 * that order.
 */
using AgentModel;
using System;
using JalmenexAlta.Messages;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddTcpServer: AggregateCommand
{
    internal Guid DeviceComponentUId { get; }
    internal Guid ModbusSlaveUId { get; }
    internal TcpServerInterface Interface { get; }

    public AddTcpServer(TcpServerInterface communicationInterface, Guid deviceComponentUId, Guid modbusSlaveUId)
    {
        DeviceComponentUId = deviceComponentUId;
        ModbusSlaveUId = modbusSlaveUId;
        Interface = communicationInterface;
    }
}
