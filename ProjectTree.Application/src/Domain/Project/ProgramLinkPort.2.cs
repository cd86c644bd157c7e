/*
 * Port for program links that forwards connecting, listing, disconnecting and snapshotting to an
 * inner port chosen by connection type. It reuses that inner port's id and connectable list as its
 * own. Only the From factory can create it, and From rejects a null inner port.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

internal sealed class ProgramLinkPort : Port<ProgramLink, ProgramLink>
{
    private readonly Port<ProgramLink, ProgramLink> _portByConnectionType;
    
    private ProgramLinkPort(Port<ProgramLink, ProgramLink> portByConnectionType) 
        : base(portByConnectionType.UniqueId, portByConnectionType.ConnectableComponents)
    {
        _portByConnectionType = portByConnectionType;
    }

    internal static ProgramLinkPort From(Port<ProgramLink, ProgramLink> portByConnectionType)
    {
        if (portByConnectionType == null) throw new ArgumentNullException(nameof(portByConnectionType));
        
        return new ProgramLinkPort(portByConnectionType);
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

    /// <summary>
    /// Wraps the inner port's snapshot rather than building one from this port's own state.
    /// </summary>
    internal override ProgramLinkPortSnapshot CreateSnapshot()
    {
        return new ProgramLinkPortSnapshot(_portByConnectionType.CreateSnapshot());
    }
    
    /// <summary>
    /// A count limit is available only when the inner port is a VarPort; any other inner port type
    /// throws NotSupportedException, so callers must know the port kind before asking.
    /// </summary>
    internal Option<int> GetMaxCount()
    {
        return _portByConnectionType is VarPort<ProgramLink, ProgramLink> port
            ? port.GetMaxCount()
            : throw new NotSupportedException();
    }
}
