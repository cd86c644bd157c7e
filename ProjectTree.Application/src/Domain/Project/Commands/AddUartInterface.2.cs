/*
 * Aggregate command to add a UART interface. It names the device component and the Modbus slave by
 * unique id, and each constructor argument goes to its matching property regardless of argument
 * order.
 */
namespace ProjectTree.Application.Domain.Project.Commands
{
    using AgentModel;
    using System;

    internal sealed class AddUartInterface : AggregateCommand
    {
        public AddUartInterface(
            UartInterface communicationInterface,
            Guid deviceComponentUId,
            Guid modbusSlaveUId)
        {
            DeviceComponentUId = deviceComponentUId;
            ModbusSlaveUId = modbusSlaveUId;
            Interface = communicationInterface;
        }

        internal Guid DeviceComponentUId { get; }
        internal Guid ModbusSlaveUId { get; }
        internal UartInterface Interface { get; }
    }
}
