/*
 * Modbus TCP master domain event for an added slave, carrying its name, identifier and editor
 * content but no connectable components.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain.Events.ModbusMaster.Tcp
{
    internal sealed class SlaveAdded : DomainEvent
    {
        internal string Name { get; }
        internal Guid UniqueId { get; }
        internal ComponentEditorInfo Content { get; }

        public SlaveAdded(string name, Guid uniqueId, ComponentEditorInfo content)
        {
            Name = name;
            UniqueId = uniqueId;
            Content = content;
        }
    }
}
