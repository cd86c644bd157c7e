/*
 * Port for program links that forwards connecting, listing and removal to a wrapped port and adds
 * only its own wording for capacity failures. The wrapped port must be a VarPort for the limit to
 * be read.
 */
using System;
using System.Collections.Generic;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Exceptions;
using ProjectTree.Application.Properties;

namespace ProjectTree.Application.Domain.Project;

internal sealed class ProgramLinkPort : Port<ProgramLink, ProgramLink>
{
    private readonly Port<ProgramLink, ProgramLink> _portByConnectionType;

    private ProgramLinkPort(Port<ProgramLink, ProgramLink> portByConnectionType) : base(portByConnectionType.UniqueId)
    {
        _portByConnectionType = portByConnectionType;
    }

    internal static ProgramLinkPort From(Port<ProgramLink, ProgramLink> portByConnectionType)
    {
        // A null wrapped port throws ArgumentNullException, so every instance has a port to
        // forward to.
        if (portByConnectionType != null)
            return new ProgramLinkPort(portByConnectionType);

        throw new ArgumentNullException(nameof(portByConnectionType));
    }

    internal override void ConnectComponent(ProgramLink component)
    {
        _portByConnectionType.ConnectComponent(component);
    }

    internal override IEnumerable<ProgramLink> GetConnectedComponents()
    {
        return _portByConnectionType.GetConnectedComponents();
    }

    internal override void DisconnectComponent(Func<ProgramLink, bool> predicate)
    {
        _portByConnectionType.DisconnectComponent(predicate);
    }

    internal override Result<Unit> CanAddComponent(int count, string displayName)
    {
        // Success passes through. A CanNotAddComponentException is replaced by one whose message
        // names the wrapped port's maximum count, other failures are returned unchanged, and a
        // null exception throws NotSupportedException.
        Result<Unit> result = _portByConnectionType.CanAddComponent(count, displayName);

        return result.Match(
            _ => (Result<Unit>)Unit.Default,
            exception => exception switch
            {
                CanNotAddComponentException _ => (Result<Unit>)new CanNotAddComponentException(string.Format(Resources.CannotAddProgramLinkDueLimit, GetMaxCount().Count.Unwrap(), GetConnectedComponents().Count())),
                null => throw new NotSupportedException(),
                _ => (Result<Unit>)exception
            }
        );
    }

    /// <summary>
    /// The snapshot wraps the inner port's snapshot.
    /// </summary>
    internal override ProgramLinkPortSnapshot CreateSnapshot() => new ProgramLinkPortSnapshot(_portByConnectionType.CreateSnapshot());

    internal override MaxCount GetMaxCount()
    {
        // Only a VarPort exposes a limit here; any other wrapped port type throws
        // NotSupportedException.
        return _portByConnectionType is VarPort<ProgramLink, ProgramLink> varPort
            ? varPort.GetMaxCount()
            : throw new NotSupportedException();
    }
}
