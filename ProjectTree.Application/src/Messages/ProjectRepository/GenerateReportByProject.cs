/*
 * Carries a Build callback that takes a ProjectSnapshot and returns a Task, so the handler can
 * pass the snapshot to asynchronous report code.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using System;
using System.Threading.Tasks;

namespace ProjectTree.Application.Messages.ProjectRepository;

internal sealed class GenerateReportByProject
{
    internal GenerateReportByProject(Func<ProjectSnapshot, Task> build)
    {
        Build = build;
    }

    public Func<ProjectSnapshot, Task> Build { get; }
}
