/*
 * Requests one component by its component id within the target identified by a string unique id.
 */
namespace ProjectTree.Application.Messages.DeviceTargetRepository;

internal class LoadComponentById(string componentId, string targetUniqueId)
{
    public string ComponentId { get; } = componentId;
    public string TargetUniqueId { get; } = targetUniqueId;
}
