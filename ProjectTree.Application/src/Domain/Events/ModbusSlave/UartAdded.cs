/*
 * Modbus slave domain event for an added UART, carrying its name, identifier and editor content,
 * unlike the serial master UartAdded, which carries a snapshot.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain.Events.ModbusSlave
{
    internal sealed class UartAdded : DomainEvent
    {
        internal string Name { get; }
        internal Guid UniqueId { get; }
        internal ComponentEditorInfo Content { get; }
        public UartAdded(string name, Guid uniqueId, ComponentEditorInfo content)
        {
            Name = name;
            UniqueId = uniqueId;
            Content = content;
        }
    }
}
