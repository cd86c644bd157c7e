/*
 * Request to load one device target by its unique id.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;

namespace ProjectTree.Application.Messages.DeviceTargetRepository;

internal sealed class LoadDeviceTargetByUniqueId
{
    public LoadDeviceTargetByUniqueId(string uniqueId)
    {
        UniqueId = uniqueId;
    }

    public string UniqueId { get; }
}
