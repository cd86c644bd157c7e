/*
 * Declares three ways to create a Port against a device target: by connector id, by connector
 * object, or by modification name and component. Each requires TComponent and TComponentSnapshot
 * to convert into each other through IComponent and IComponentSnapshot.
 */
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
    interface ICreatePortService
    {
        Port<TComponent, TComponentSnapshot> CreateByConnectorId<TComponent, TComponentSnapshot>(
            string connectorId, DeviceTarget.DeviceTarget target)
            where TComponent : class, IComponent<TComponentSnapshot>
            where TComponentSnapshot : class, IComponentSnapshot<TComponent>;
        
        /// <summary>
        /// The task-adding code calls this with ProgramLink for both type arguments, so ProgramLink
        /// must be both its own component and its own snapshot, and wraps the returned port with
        /// ProgramLinkPort.From.
        /// </summary>
        Port<TComponent, TComponentSnapshot> CreateByConnector<TComponent, TComponentSnapshot>(
            BaseConnector connector, DeviceTarget.DeviceTarget target)
            where TComponent : class, IComponent<TComponentSnapshot>
            where TComponentSnapshot : class, IComponentSnapshot<TComponent>;
        
        Port<TComponent, TComponentSnapshot> CreatePortBy<TComponent, TComponentSnapshot>(
            string modificationName,
            DeviceTarget.DeviceTarget target,
            Component component)
            where TComponent : class, IComponent<TComponentSnapshot>
            where TComponentSnapshot : class, IComponentSnapshot<TComponent>;
    }
}
