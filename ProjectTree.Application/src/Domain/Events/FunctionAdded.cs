/*
 * Domain event for an added function, carrying its instance name, unique identifier, editor
 * content and file names; its shape matches FunctionBlockAdded exactly, so only the event type
 * tells them apart.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class FunctionAdded : DomainEvent
    {
        internal string InstanceName { get; }
        internal Guid UniqueId { get; }
        internal ComponentEditorInfo Content { get; }
        internal ComponentFileNames FileNames { get; }

        public FunctionAdded(
            string instanceName,
            Guid uniqueId,
            ComponentEditorInfo content,
            ComponentFileNames fileNames)
        {
            InstanceName = instanceName;
            UniqueId = uniqueId;
            Content = content;
            FileNames = fileNames;
        }
    }
}
