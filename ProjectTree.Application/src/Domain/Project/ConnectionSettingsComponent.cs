/*
 * Models the project's connection settings component, which opens in the editor plugin named by
 * PluginUrn. It is either built fresh from an id, a name and file names, or restored from a
 * snapshot. CreateSnapshot writes out the same four values that the snapshot constructor reads
 * back.
 */
using System;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project
{
	/// <summary>
	/// Represents the connection settings component in a project.
	/// </summary>
	internal class ConnectionSettingsComponent : NewProjectComponent, IComponent<ConnectionSettingsSnapshot>, ISavableComponent, IEditableComponent
	{
		internal static readonly Urn PluginUrn = Urn.FromNss("device_connection_settings_editor.plugin");

		/// <inheritdoc/>
		public ComponentFileNames FileNames { get; set; }

		/// <inheritdoc/>
		public ComponentEditorInfo Content { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionSettingsComponent"/> class.
		/// </summary>
		/// <param name="uniqueId">The unique id.</param>
		/// <param name="instanceName">The instance name.</param>
		/// <param name="fileNames">The file names.</param>
		public ConnectionSettingsComponent(Guid uniqueId, string instanceName, ComponentFileNames fileNames)
			: base(uniqueId, instanceName)
		{
			FileNames = fileNames;
			// A fresh component pairs the plugin urn with an empty string, while a restored one
			// takes whatever Content the snapshot holds.
			Content = new ComponentEditorInfo(PluginUrn, string.Empty);
		}

		public ConnectionSettingsComponent(ConnectionSettingsSnapshot snapshot)
			: base(snapshot.UniqueId, snapshot.InstanceName)
		{
			Content = snapshot.Content;
			FileNames = snapshot.FileNames;
		}

		/// <inheritdoc/>
		public override ConnectionSettingsSnapshot CreateSnapshot()
		{
			return new ConnectionSettingsSnapshot(UniqueId, InstanceName, FileNames, Content);
		}

		/// <inheritdoc/>
		public FList<DomainEvent> ChangeFileNames(ComponentFileNames fileNames)
		{
			// Unlike the helper device component, a file-name change here raises no event in
			// either branch. The public setter also lets callers assign FileNames directly.
			if (FileNames == fileNames)
			{
				return [];
			}

			FileNames = fileNames;
			return [];
		}
	}
}
