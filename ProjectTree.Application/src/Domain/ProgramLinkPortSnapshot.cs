/*
 * Wraps another port snapshot for program links and takes over its unique id. Restoring rebuilds
 * the inner port first and then converts it with ProgramLinkPort.From.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

internal sealed class ProgramLinkPortSnapshot : PortSnapshot<ProgramLink, ProgramLink>
{
    internal PortSnapshot<ProgramLink, ProgramLink> Port { get; }

    internal ProgramLinkPortSnapshot(PortSnapshot<ProgramLink, ProgramLink> port) : base(port.UniqueId)
    {
        Port = port;
    }

    internal override ProgramLinkPort CreatePort() => ProgramLinkPort.From(Port.CreatePort());
}
