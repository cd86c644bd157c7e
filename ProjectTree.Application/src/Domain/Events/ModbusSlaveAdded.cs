/*
 * Domain event for an added Modbus slave. It carries its name, unique id and editor content info,
 * the components that can connect to it as an immutable array, and an optional maximum count.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using FunctionalProgramming;
    using ProjectTree.Application.Domain.Project;
    using System.Collections.Immutable;
    using System;

    internal sealed class ModbusSlaveAdded : DomainEvent
    {
        public ModbusSlaveAdded(
            string name,
            Guid uniqueId,
            ComponentEditorInfo content,
            ImmutableArray<ConnectableComponent> connectableComponents,
            Option<int> maxCount)
        {
            Name = name;
            UniqueId = uniqueId;
            Content = content;
            ConnectableComponents = connectableComponents;
            MaxCount = maxCount;
        }

        internal string Name { get; }
        internal Guid UniqueId { get; }
        internal ComponentEditorInfo Content { get; }
        internal ImmutableArray<ConnectableComponent> ConnectableComponents { get; }
        /// <summary>
        /// An Option, so the maximum count may be absent; a present value holds the limit.
        /// </summary>
        internal Option<int> MaxCount { get; }
    }
}
