/*
 * Declares creating a program organisation unit component for a device target.
 */
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

interface ICreatePouComponentService
{
    PouComponent CreateByDeviceTarget(DeviceTarget.DeviceTarget deviceTarget, Guid pouUId);
}
