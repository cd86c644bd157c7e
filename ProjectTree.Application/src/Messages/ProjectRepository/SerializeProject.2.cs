/*
 * Hands the project repository an async callback that receives a project snapshot to serialize.
 */
using ProjectTree.Application.Domain;

namespace ProjectTree.Application.Messages.ProjectRepository;

internal sealed class SerializeProject
{
    internal Func<ProjectSnapshot, Task> Serialize { get; }

    internal SerializeProject(Func<ProjectSnapshot, Task> serialize)
    {
        // A null callback is rejected at construction time, so Serialize is never null afterwards.
        Serialize = serialize ?? throw new ArgumentNullException(nameof(serialize));
    }
}
