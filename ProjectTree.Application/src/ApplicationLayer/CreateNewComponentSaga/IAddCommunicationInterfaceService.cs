/*
 * Declares how TCP server and UART interfaces are added under a parent and device, each with its
 * file names and owning plugin.
 */
using System.Collections.Immutable;
using FunctionalProgramming;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

public interface IAddCommunicationInterfaceService
{
    Task AddTcpServer(Guid componentUId, ImmutableArray<string> fileNames, string targetComponentId, string instanceName, Guid parentComponentUId, Guid deviceComponentUId, Urn pluginUrn);
    Task AddUartInterface(Guid componentUId, ImmutableArray<string> fileNames, string targetComponentId, string instanceName, Guid parentComponentUId, Guid deviceComponentUId, Urn pluginUrn);
    /// <summary>
    /// Same arguments as AddUartInterface plus the target connection groups that the serial variant
    /// needs.
    /// </summary>
    Task AddSerialUartInterface(Guid componentUId, ImmutableArray<string> fileNames, string targetComponentId, string instanceName, Guid parentComponentUId, Guid deviceComponentUId, Urn pluginUrn, FList<string> targetConnectionGroups);
}
