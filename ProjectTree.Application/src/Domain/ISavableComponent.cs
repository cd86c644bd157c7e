/*
 * Exposes settable ComponentFileNames, the type the task-adding code builds from the given
 * file-name array.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

interface ISavableComponent
{
    internal ComponentFileNames FileNames { get; set; }
}
