/*
 * Holds a connection settings component's id, name, file names and editor content, and rebuilds
 * the component from the whole snapshot.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

internal class ConnectionSettingsSnapshot(Guid uniqueId, string name, ComponentFileNames fileNames, ComponentEditorInfo content) : NewProjectComponentSnapshot(uniqueId, name)
{
    public ComponentFileNames FileNames { get; } = fileNames;

    public ComponentEditorInfo Content { get; } = content;

    public override ConnectionSettingsComponent CreateComponent()
    {
        // The component receives the snapshot itself rather than separate values.
        return new ConnectionSettingsComponent(this);
    }
}
