/*
 * Flags for which parts of a project are open; All combines the four flags, value 23.
 */
namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

[Flags]
public enum State
{
    None = 0,
    DeviceOpened = 1,
    AllPouComponentsOpened = 2,
    AllCommunicationsOpened = 4,
    AllConfiguratorDevicesOpened = 16,
    All = DeviceOpened | AllPouComponentsOpened | AllCommunicationsOpened | AllConfiguratorDevicesOpened,
}
