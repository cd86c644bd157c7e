/*
 * Domain event for an added UART, carrying only its name, unique id and editor content info, all
 * fixed at construction.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using ProjectTree.Application.Domain.Project;
    using System;

    internal sealed class UartAdded : DomainEvent
    {
        public UartAdded(
            string name,
            Guid uniqueId,
            ComponentEditorInfo content)
        {
            Name = name;
            UniqueId = uniqueId;
            Content = content;
        }

        internal string Name { get; }
        internal Guid UniqueId { get; }
        internal ComponentEditorInfo Content { get; }
    }
}
