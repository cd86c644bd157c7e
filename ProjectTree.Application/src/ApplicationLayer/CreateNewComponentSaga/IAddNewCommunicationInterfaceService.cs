/*
 * Declares asynchronous operations that add a TCP server or a UART interface component, taking the
 * same argument list as the Modbus component operations.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga
{
    public interface IAddNewCommunicationInterfaceService
    {
        /// <summary>
        /// The plugin Urn comes last, after the parent and device component Guids.
        /// </summary>
        Task AddTcpServer(
            Guid componentUId,
            ImmutableArray<string> fileNames,
            string targetComponentId,
            string instanceName,
            Guid parentComponentUId,
            Guid deviceComponentUId,
            Urn pluginUrn);

        Task AddUartInterface(
            Guid componentUId,
            ImmutableArray<string> fileNames,
            string targetComponentId,
            string instanceName,
            Guid parentComponentUId,
            Guid deviceComponentUId,
            Urn pluginUrn);
    }
}
