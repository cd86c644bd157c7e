/*
 * Signal in the open-project flow that carries a device id and that device's target id.
 */
using System;

namespace ProjectTree.Application.Messages.OpenProjectSaga;

internal sealed class AllTasksOpenedFromFile
{
    public AllTasksOpenedFromFile(Guid deviceUId, string deviceTargetUId)
    {
        DeviceUId = deviceUId;
        DeviceTargetUId = deviceTargetUId;
    }

    internal Guid DeviceUId { get; }
    internal string DeviceTargetUId { get; }
}
