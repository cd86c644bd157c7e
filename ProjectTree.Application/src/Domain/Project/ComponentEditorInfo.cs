/*
 * Value object naming an editor plugin by URN with a display name; equality uses only the URN, so
 * differing display names still compare equal.
 */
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
