/*
 * Domain event for an added function block, carrying its instance name, unique identifier, editor
 * content and file names; it has the same shape as FunctionAdded, so handlers can tell them apart
 * only by the event type.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class FunctionBlockAdded : DomainEvent
    {
        internal string InstanceName { get; }
        internal Guid UniqueId { get; }
        internal ComponentEditorInfo Content { get; }
        internal ComponentFileNames FileNames { get; }

        public FunctionBlockAdded(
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
