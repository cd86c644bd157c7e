/*
 * Declares creation of a PouComponent from a device target alone, with no name or file arguments.
 */
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.DeviceTarget;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain
{
    interface ICreatePouComponentService
    {
        PouComponent CreateByDeviceTarget(DeviceTarget.DeviceTarget deviceTarget);
    }
}
