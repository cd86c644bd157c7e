/*
 * Declares AddCyclicTask; the shown implementation first has the plugin side add the child
 * component and updates the project only if that succeeds.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga
{
    public interface IAddNewTaskComponentService
    {
        Task AddCyclicTask(
            Guid componentUId,
            ImmutableArray<string> fileNames,
            string targetComponentId,
            string instanceName,
            Guid parentComponentUId,
            Urn pluginUrn);
    }
}
