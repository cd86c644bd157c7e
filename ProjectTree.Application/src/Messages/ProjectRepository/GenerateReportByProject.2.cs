/*
 * Hands the project repository an async callback that receives a project snapshot to build the
 * report from.
 */
using ProjectTree.Application.Domain;

namespace ProjectTree.Application.Messages.ProjectRepository;

internal sealed class GenerateReportByProject(Func<ProjectSnapshot, Task> build)
{
    public Func<ProjectSnapshot, Task> Build { get; } = build;
}
