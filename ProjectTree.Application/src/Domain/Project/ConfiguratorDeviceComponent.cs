/*
 * Holds a helper component's name, file names, urn and display name, and turns each real change of
 * name or file names into a domain event. Both change methods return an empty list when the new
 * value matches the current one, so callers can forward the result without checking it. The urn
 * and display name never change after construction.
 */
using System;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project
{
	/// <summary>
	/// Represents an configurator device component in a project.
	/// Configurator device components are part of ConfiguratorDevices and target.
	/// They are not included in the ECU project and won't be deployed to the ECU.
	/// They are only used to support the user in orienting what components are included in the project
	/// and need acces to the configurator (ie. when the user opens an exposing method).
	/// </summary>
	internal sealed class ConfiguratorDeviceComponent : NewProjectComponent, IEditableInstanceName, ISavableComponent
	{
		/// <inheritdoc/>
		public ComponentFileNames FileNames { get; private set; }

		/// <inheritdoc/>
		public Urn Urn { get; }

		/// <inheritdoc/>
		public string DisplayName { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfiguratorDeviceComponent"/> class.
		/// </summary>
		/// <param name="uniqueId">The unique id.</param>
		/// <param name="instanceName">The name of this component (identifier).</param>
		/// <param name="fileNames">The filenames of this component.</param>
		/// <param name="urn">The urn of the subcomponent.</param>
		/// <param name="displayName">Display name of the subcomponent (taken from the ETF).</param>
		public ConfiguratorDeviceComponent(Guid uniqueId, string instanceName, ComponentFileNames fileNames, Urn urn, string displayName)
			: base(uniqueId, instanceName)
		{
			FileNames = fileNames;
			Urn = urn;
			DisplayName = displayName;
		}

		/// <summary>
		/// Changes the name of this instance.
		/// </summary>
		/// <param name="name">the new name of the instance (may not be null or empty or whitespace or file invalid.).</param>
		/// <returns>A list with the executed domain events.</returns>
		public FList<DomainEvent> ChangeInstanceName(string name)
		{
			// The comparison is culture-sensitive and case-sensitive, so a name that differs only
			// in letter case counts as a change and raises an event.
			if (string.Equals(InstanceName, name, StringComparison.CurrentCulture))
			{
				return [];
			}

			InstanceName = name;
			// The event carries only the id and the new name, while ChangeFileNames sends a full
			// snapshot.
			DomainEvent instanceNameChanged = new ComponentInstanceNameChanged(UniqueId, InstanceName);
			return [instanceNameChanged];
		}

		/// <inheritdoc/>
		public FList<DomainEvent> ChangeFileNames(ComponentFileNames fileNames)
		{
			if (FileNames == fileNames)
			{
				return [];
			}

			// The new file names are assigned before the snapshot is taken, so the
			// ComponentRenamed event reports the new names rather than the old ones.
			FileNames = fileNames;
			DomainEvent fileNameChanged = new ComponentRenamed(CreateSnapshot());
			return [fileNameChanged];
		}

		/// <inheritdoc/>
		public override ConfiguratorDeviceComponentSnapshot CreateSnapshot()
		{
			return new ConfiguratorDeviceComponentSnapshot(UniqueId, InstanceName, FileNames, Urn, DisplayName);
		}
	}
}
