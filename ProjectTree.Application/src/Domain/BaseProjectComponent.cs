/*
 * Marks components that expose editor content or can be built.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using UniformResourceName;

namespace ProjectTree.Application.Domain;

interface IEditableComponent
{
    internal ComponentEditorInfo Content { get; }
}

interface IBuildableComponent
{
    /// <summary>
    /// Building yields a list of built components for the given parent.
    /// </summary>
    internal FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId);
}
