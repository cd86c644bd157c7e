/*
 * Immutable wrapper holding a single device component snapshot.
 */
using ProjectTree.Application.Domain;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

internal readonly struct DeviceContext
{
    internal DeviceComponentSnapshot Device { get; }

    internal DeviceContext(DeviceComponentSnapshot deviceComponent) =>
        Device = deviceComponent;
}
