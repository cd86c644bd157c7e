/*
 * Value object describing one component as built into a project: its id, plugin URN, target
 * component id, and optional parent id and visual connector id.
 */
using AgentModel;
using FunctionalProgramming;
using System.Collections.Generic;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project
{
	internal sealed class BuildedProjectComponent
		: ValueObject<BuildedProjectComponent>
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
			Option<string> visualConnectorId
		) 
		{
			ComponentUId = componentUId;
			PluginUrn = pluginUrn;
			TargetComponentId = targetComponentId;
			ParentComponentUId = parentComponentUId;
			VisualConnectorId = visualConnectorId;
		}

		/// <summary>
		/// All five properties are yielded here for the ValueObject base to compare. A new property
		/// left out of this list would not take part in equality, so two instances differing only
		/// in it would compare equal.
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
