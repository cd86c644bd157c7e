/*
 * Wraps a port snapshot for project nodes and takes over its unique id, so the wrapper and the
 * inner snapshot always report the same id. Restoring rebuilds the inner port and wraps it in a
 * new ProjectComponentPort, the same wrapping the node builders apply to new ports.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

internal sealed class ProjectComponentPortSnapshot : PortSnapshot<NewProjectComponent, NewProjectComponentSnapshot>
{
    internal PortSnapshot<NewProjectComponent, NewProjectComponentSnapshot> Port { get; }

    internal ProjectComponentPortSnapshot(PortSnapshot<NewProjectComponent, NewProjectComponentSnapshot> port) : base(port.UniqueId)
    {
        Port = port;
    }

    internal override ProjectComponentPort CreatePort()
    {
        return new ProjectComponentPort(Port.CreatePort());
    }
}
