/*
 * Declares Build, which turns a component into an FList of BuildedProjectComponent under the given
 * parent Guid and optional visual connector id.
 */
using System;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
    internal interface IBuildableComponent
    {
        internal FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId);
    }
}
