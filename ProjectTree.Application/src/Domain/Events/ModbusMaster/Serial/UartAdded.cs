/*
 * Modbus serial master domain event carrying the snapshot of an added UART interface.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events.ModbusMaster.Serial
{
    internal sealed class UartAdded : DomainEvent
    {
        internal SerialUartInterfaceSnapshot Uart { get; }

        public UartAdded(SerialUartInterfaceSnapshot uart)
        {
            Uart = uart;
        }
    }
}
