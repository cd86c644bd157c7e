/*
 * Adapts a generic port snapshot over project components, copying its id and connectable
 * components, and wraps the port it creates in a ProjectComponentPort.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class ProjectComponentPortSnapshot : PortSnapshot<NewProjectComponent, NewProjectComponentSnapshot>
	{
		internal PortSnapshot<NewProjectComponent, NewProjectComponentSnapshot> Port { get; }

		/// <summary>
		/// The wrapped snapshot is kept so that CreatePort can delegate to its concrete subclass,
		/// such as a slot or var port snapshot.
		/// </summary>
		internal ProjectComponentPortSnapshot(PortSnapshot<NewProjectComponent, NewProjectComponentSnapshot> port)
			: base(port.UniqueId, port.ConnectableComponents)
		{
			Port = port;
		}

		internal override ProjectComponentPort CreatePort()
		{
			return new ProjectComponentPort(Port.CreatePort());
		}
	}
}
