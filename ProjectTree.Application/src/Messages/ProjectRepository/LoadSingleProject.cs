/*
 * A request with no data, exposed as a single lazily created instance. The private constructor
 * prevents other instances, so all senders share one object.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using System;

namespace ProjectTree.Application.Messages.ProjectRepository;

internal sealed class LoadSingleProject
{
    static internal LoadSingleProject Instance => _lazy.Value;

    private LoadSingleProject()
    {
    }

    static readonly Lazy<LoadSingleProject> _lazy = new(() => new LoadSingleProject());
}
