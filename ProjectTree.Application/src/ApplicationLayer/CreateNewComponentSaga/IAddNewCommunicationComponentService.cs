/*
 * Declares the asynchronous operations that add Modbus slave, master and slave-device components
 * to a project; all three take the same seven arguments and return a Task.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga
{
    public interface IAddNewCommunicationComponentService
    {
        /// <summary>
        /// Besides the parent's unique id, each method takes a separate device component Guid,
        /// which the cyclic-task operation does not have; targetComponentId is a string while the
        /// other ids are Guids.
        /// </summary>
        Task AddModbusSlave(
            Guid componentUId,
            ImmutableArray<string> fileNames,
            string targetComponentId,
            string instanceName,
            Guid parentComponentUId,
            Guid deviceComponentUId,
            Urn pluginUrn);

        Task AddModbusMaster(
            Guid componentUId,
            ImmutableArray<string> fileNames,
            string targetComponentId,
            string instanceName,
            Guid parentComponentUId,
            Guid deviceComponentUId,
            Urn pluginUrn);
        
        Task AddModbusSlaveDevice(
            Guid componentUId,
            ImmutableArray<string> fileNames,
            string targetComponentId,
            string instanceName,
            Guid parentComponentUId,
            Guid deviceComponentUId,
            Urn pluginUrn);
    }
}
