/*
 * Carries a serialize callback that takes a ProjectSnapshot. The constructor rejects null with
 * ArgumentNullException, so Serialize is never null.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using System;
using System.Threading.Tasks;

namespace ProjectTree.Application.Messages.ProjectRepository;

internal sealed class SerializeProject
{
    internal SerializeProject(Func<ProjectSnapshot, Task> serialize)
    {
        Serialize = serialize ?? throw new ArgumentNullException(nameof(serialize));
    }

    internal Func<ProjectSnapshot, Task> Serialize { get; }
}
