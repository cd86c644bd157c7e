/*
 * Modbus serial master domain event for an added master, carrying its name, identifier, editor
 * content and connectable components; it has the same shape as the TCP MasterAdded, so only the
 * namespace tells them apart.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;
using System.Collections.Immutable;

namespace ProjectTree.Application.Domain.Events.ModbusMaster.Serial
{
    internal sealed class MasterAdded : DomainEvent
    {
        internal string Name { get; }
        internal Guid UniqueId { get; }
        internal ComponentEditorInfo Content { get; }
        internal ImmutableArray<ConnectableComponent> ConnectableComponents { get; }

        public MasterAdded(
            string name,
            Guid uniqueId,
            ComponentEditorInfo content,
            ImmutableArray<ConnectableComponent> connectableComponents)
        {
            Name = name;
            UniqueId = uniqueId;
            Content = content;
            ConnectableComponents = connectableComponents;
        }
    }
}
