/*
 * Wraps another program link port snapshot, copying its id and connectable components. The port it
 * creates is turned into a ProgramLinkPort via ProgramLinkPort.From.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class ProgramLinkPortSnapshot : PortSnapshot<ProgramLink, ProgramLink>
	{
		internal PortSnapshot<ProgramLink, ProgramLink> Port { get; }

		/// <summary>
		/// port must be non-null, since its properties are read in the base constructor call.
		/// </summary>
		internal ProgramLinkPortSnapshot(PortSnapshot<ProgramLink, ProgramLink> port)
			: base(port.UniqueId, port.ConnectableComponents)
		{
			Port = port;
		}

		internal override ProgramLinkPort CreatePort()
		{
			return ProgramLinkPort.From(Port.CreatePort());
		}
	}
}
