/*
 * Modbus slave domain event for an added TCP server, carrying its name, identifier and editor
 * content, with no connectable components.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain.Events.ModbusSlave;

internal sealed class TcpServerAdded : DomainEvent
{
    internal string Name { get; }
    
    internal Guid UniqueId { get; }

    internal ComponentEditorInfo Content { get; }

    public TcpServerAdded(
        string name,
        Guid uniqueId,
        ComponentEditorInfo content)
    {
        Name = name;
        UniqueId = uniqueId;
        Content = content;
    }
}
