/*
 * Requests a device target by its unique id, given as a string.
 */
namespace ProjectTree.Application.Messages.DeviceTargetRepository;

internal sealed class LoadDeviceTargetByUniqueId(string uniqueId)
{
    public string UniqueId { get; } = uniqueId;
}
