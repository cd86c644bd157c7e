/*
 * Declares creating ports for a device target, by connector ID, by connector, or by modification
 * ID with a component.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

interface ICreatePortService
{
    /// <summary>
    /// The constraints bind each component type to its snapshot type and back, so a port can only
    /// pair a component with its own snapshot kind.
    /// </summary>
    public Port<TComponent, TComponentSnapshot> CreateByConnectorId<TComponent, TComponentSnapshot>(string connectorId, DeviceTarget.DeviceTarget target)
        where TComponent: class, IComponent<TComponentSnapshot>
        where TComponentSnapshot : class, IComponentSnapshot<TComponent>;
    /// <summary>
    /// Same result as CreateByConnectorId, but starting from a connector object that is already
    /// resolved.
    /// </summary>
    public Port<TComponent, TComponentSnapshot> CreateByConnector<TComponent, TComponentSnapshot>(BaseConnector connector, DeviceTarget.DeviceTarget target)
        where TComponent: class, IComponent<TComponentSnapshot>
        where TComponentSnapshot : class, IComponentSnapshot<TComponent>;
    /// <summary>
    /// Also needs the target component, since the port is found through one of its modifications.
    /// </summary>
    public Port<TComponent, TComponentSnapshot> CreatePortBy<TComponent, TComponentSnapshot>(string modificationId, DeviceTarget.DeviceTarget target, DeviceTarget.Component component)
        where TComponent: class, IComponent<TComponentSnapshot>
        where TComponentSnapshot : class, IComponentSnapshot<TComponent>;
}
