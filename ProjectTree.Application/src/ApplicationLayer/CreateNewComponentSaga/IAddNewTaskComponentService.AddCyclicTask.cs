/*
 * Declares adding a cyclic task component under a parent component.
 */
using System.Collections.Immutable;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

public partial interface IAddNewTaskComponentService
{
    public Task AddCyclicTask(Guid componentUId, ImmutableArray<string> fileNames, string targetComponentId, string instanceName, Guid parentComponentUId, Urn pluginUrn);
}
