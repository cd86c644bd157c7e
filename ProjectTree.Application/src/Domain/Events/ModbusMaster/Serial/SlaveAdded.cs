/*
 * Modbus serial master domain event carrying the whole snapshot of an added serial slave instead
 * of separate values.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events.ModbusMaster.Serial
{
    internal sealed class SlaveAdded : DomainEvent
    {
        internal SerialSlaveComponentSnapshot SerialSlave { get; }

        public SlaveAdded(SerialSlaveComponentSnapshot serialSlave)
        {
            SerialSlave = serialSlave;
        }
    }
}
