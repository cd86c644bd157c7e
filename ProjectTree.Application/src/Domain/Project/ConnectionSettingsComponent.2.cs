/*
 * Project component for device connection settings that is saved as files and opened in an editor
 * identified by a fixed plugin URN. New instances get editor info with that URN and an empty
 * display name. The snapshot constructor restores the stored content and file names, and
 * CreateSnapshot writes them back unchanged.
 */
using System;
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

internal class ConnectionSettingsComponent : NewProjectComponent, IComponent<ConnectionSettingsSnapshot>, ISavableComponent, IEditableComponent
{
    internal static readonly UniformResourceName.Urn PluginUrn = UniformResourceName.Urn.FromNss("device_connection_settings_editor.plugin");
    /// <summary>
    /// Settable after construction, unlike Content, so the file set can change while the editor
    /// info stays fixed.
    /// </summary>
    public ComponentFileNames FileNames { get; set; }
    public ComponentEditorInfo Content { get; }

    public ConnectionSettingsComponent(Guid uniqueId, string name, ComponentFileNames fileNames) : base(uniqueId, name)
    {
        FileNames = fileNames;
        Content = new ComponentEditorInfo(PluginUrn, string.Empty);
    }
    
    public ConnectionSettingsComponent(ConnectionSettingsSnapshot snapshot) : base(snapshot.UniqueId, snapshot.Name)
    {
        Content = snapshot.Content;
        FileNames = snapshot.FileNames;
    }

    public override ConnectionSettingsSnapshot CreateSnapshot()
    {
        return new ConnectionSettingsSnapshot(UniqueId, Name, FileNames, Content);
    }
}
