/*
 * Exposes a component's ComponentEditorInfo, which the task-adding code builds from a plugin Urn
 * and a display name.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
    internal interface IEditableComponent
    {
        internal ComponentEditorInfo Content { get; }
    }
}
