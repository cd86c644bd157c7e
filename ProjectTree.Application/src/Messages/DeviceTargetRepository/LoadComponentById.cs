/*
 * Request to load one component by its id within a device target, which is identified by the
 * target's unique id.
 */
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Messages.DeviceTargetRepository;

internal class LoadComponentById
{
    public LoadComponentById(string componentId, string targetUniqueId)
    {
        ComponentId = componentId;
        TargetUniqueId = targetUniqueId;
    }

    public string TargetUniqueId { get; }
    public string ComponentId { get; }
}
