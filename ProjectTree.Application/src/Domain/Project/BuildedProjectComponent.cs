/*
 * A value object recording a component's id, plugin URN and target component id, plus an optional
 * parent component id and visual connector id. It is compared by these values rather than by
 * reference.
 */
using AgentModel;
using FunctionalProgramming;
using System;
using System.Collections.Generic;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project
{
    internal sealed class BuildedProjectComponent : ValueObject<BuildedProjectComponent>
    {
        internal Guid ComponentUId { get; }
        internal Urn PluginUrn { get; }
        internal string TargetComponentId { get; }
        internal Option<Guid> ParentComponentUId { get; }
        internal Option<string> VisualConnectorId { get; }

        internal BuildedProjectComponent(
            Guid componentUId,
            Urn pluginUrn,
            string targetComponentId,
            Option<Guid> parentComponentUId,
            Option<string> visualConnectorId)
        {
            ComponentUId = componentUId;
            PluginUrn = pluginUrn;
            TargetComponentId = targetComponentId;
            ParentComponentUId = parentComponentUId;
            VisualConnectorId = visualConnectorId;
        }

        /// <summary>
        /// All five properties are yielded, so two instances differ if any one differs, including
        /// whether the optional parent id or connector id is present at all.
        /// </summary>
        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return ComponentUId;
            yield return PluginUrn;
            yield return TargetComponentId;
            yield return ParentComponentUId;
            yield return VisualConnectorId;
        }
    }
}
