/*
 * Snapshot of a connection-settings component that holds its file names and editor content, along
 * with the id and instance name from the base.
 */
using System;
using UniformResourceName;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

internal class ConnectionSettingsSnapshot : NewProjectComponentSnapshot
{
    public ConnectionSettingsSnapshot(Guid uniqueId, string instanceName, ComponentFileNames fileNames, ComponentEditorInfo content) : base(uniqueId, instanceName)
    {
        FileNames = fileNames;
        Content = content;
    }

    public ComponentFileNames FileNames { get; }
    public ComponentEditorInfo Content { get; }
    /// <summary>
    /// Passes the whole snapshot to the component's constructor, so the component takes its values
    /// from this object.
    /// </summary>
    public override ConnectionSettingsComponent CreateComponent()
    {
        return new ConnectionSettingsComponent(this);
    }
}
