/*
 * Value object pairing an editor plugin URN with a display name; equality uses only the URN, so
 * infos differing only in display name compare equal.
 */
using System.Collections.Generic;
using AgentModel;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project;

public sealed class ComponentEditorInfo : ValueObject<ComponentEditorInfo>
{
    internal Urn PluginUrn { get; }
    public string DisplayName { get; }

    internal ComponentEditorInfo(Urn pluginUrn, string displayName)
    {
        PluginUrn = pluginUrn;
        DisplayName = displayName;
    }
    
    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return PluginUrn;
    }
}
