/*
 * Modbus TCP master domain event for an added master, carrying its name, identifier, editor
 * content and the components that can connect to it; it shares its class name with the serial
 * master event, so the namespace must be used to tell them apart.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;
using System.Collections.Immutable;

namespace ProjectTree.Application.Domain.Events.ModbusMaster.Tcp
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
