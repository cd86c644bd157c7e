/*
 * Declares how each kind of Modbus communication component is added from shared component data.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

public interface IAddCommunicationComponentService
{
    Task AddModbusSlave(CommunicationComponentData data);
    Task AddModbusTcpMaster(CommunicationComponentData data);
    Task AddModbusSerialMaster(CommunicationComponentData data);
    Task AddSlaveToTcpMaster(CommunicationComponentData data);
    /// <summary>
    /// Only this variant also takes the connection groups of the target.
    /// </summary>
    Task AddSlaveToSerialMaster(CommunicationComponentData data, FList<string> targetConnectionGroups);
}
