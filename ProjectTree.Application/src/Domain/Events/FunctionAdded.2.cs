/*
 * Domain event for an added function. It carries the function's name, unique id, editor content
 * info and component file names, all set once in the constructor and read-only afterwards.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using ProjectTree.Application.Domain.Project;
    using System;

    internal sealed class FunctionAdded : DomainEvent
    {
        public FunctionAdded(
            string name,
            Guid uniqueId,
            ComponentEditorInfo content,
            ComponentFileNames fileNames)
        {
            Name = name;
            UniqueId = uniqueId;
            Content = content;
            FileNames = fileNames;
        }

        internal string Name { get; }
        internal Guid UniqueId { get; }
        internal ComponentEditorInfo Content { get; }
        internal ComponentFileNames FileNames { get; }
    }
}
