/*
 * Modbus slave domain event for an added slave, carrying its name, identifier, editor content and
 * connectable components. Other classes named SlaveAdded exist in the ModbusMaster namespaces, so
 * code using more than one of them must qualify the namespace.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;
using System.Collections.Immutable;

namespace ProjectTree.Application.Domain.Events.ModbusSlave
{
    internal sealed class SlaveAdded : DomainEvent
    {
        internal string Name { get; }
        internal Guid UniqueId { get; }
        internal ComponentEditorInfo Content { get; }
        internal ImmutableArray<ConnectableComponent> ConnectableComponents { get; }

        public SlaveAdded(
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
