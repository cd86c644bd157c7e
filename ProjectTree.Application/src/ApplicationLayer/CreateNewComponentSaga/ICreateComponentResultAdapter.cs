/*
 * Declares turning a plugin's create-component reply into project changes.
 */
using MessageBus;
using PluginsBridge.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

public interface ICreateComponentResultAdapter
{
    /// <summary>
    /// The trigger is passed through so the caller's flow can be resumed.
    /// </summary>
    public Task Handle(CreateComponentResult result, string targetComponentId, string instanceName, Guid parentComponentUId, Guid deviceComponentUId, Urn pluginUrn, AgentModel.Trigger trigger);
}
