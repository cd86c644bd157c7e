/*
 * Carries a TCP server interface to attach to the Modbus slave ModbusSlaveUId inside the device
 * DeviceComponentUId.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project.ModbusSlave;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddTcpServer : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }

    internal Guid ModbusSlaveUId { get; }

    internal TcpServerInterface Interface { get; }
    
    /// <summary>
    /// The interface comes first in the argument list, ahead of the device UId and then the slave
    /// UId.
    /// </summary>
    public AddTcpServer(TcpServerInterface communicationInterface, Guid deviceComponentUId, Guid modbusSlaveUId)
    {
        DeviceComponentUId = deviceComponentUId;
        ModbusSlaveUId = modbusSlaveUId;
        Interface = communicationInterface;
    }
}
