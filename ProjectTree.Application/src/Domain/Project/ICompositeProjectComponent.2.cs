/*
 * Declares a project component with children: removal by unique id yields domain events, and
 * lookup returns NewProjectComponent entries matching a predicate, or all of them.
 */
using System;
using AgentModel;
using System.Collections.Generic;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain.Project
{
    public interface ICompositeProjectComponent
    {
        IEnumerable<DomainEvent> RemoveComponentBy(Guid componentUId);
        IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate);
        IEnumerable<NewProjectComponent> GetComponents();
    }
}
