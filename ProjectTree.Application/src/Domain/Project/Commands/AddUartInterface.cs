/*
 * Carries a UART interface, resolved from the ModbusSlave namespace rather than the serial master
 * one, for the Modbus slave ModbusSlaveUId within the device DeviceComponentUId.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project.ModbusSlave;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddUartInterface : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }

    internal Guid ModbusSlaveUId { get; }

    internal UartInterface Interface { get; }
    
    /// <summary>
    /// The argument order differs from the property order: interface first, then the device UId,
    /// then the slave UId.
    /// </summary>
    public AddUartInterface(UartInterface communicationInterface, Guid deviceComponentUId, Guid modbusSlaveUId)
    {
        DeviceComponentUId = deviceComponentUId;
        ModbusSlaveUId = modbusSlaveUId;
        Interface = communicationInterface;
    }
}
