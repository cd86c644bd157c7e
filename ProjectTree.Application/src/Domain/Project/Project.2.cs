/*
 * Implements a project as an aggregate root identified by a Guid that holds metadata, a list of
 * target ids and at most one device component, under which all other components hang. State enters
 * either through the internal constructor, which starts with no device, or from a ProjectSnapshot,
 * and CreateSnapshot writes the same three parts back out. Changes arrive as commands routed to
 * the private Handle overloads registered in RegisterCommands. Each handler first resolves the
 * device, usually checking that the command's device id matches, then changes the device and
 * records one or more domain events. The query methods read the same device tree and mostly throw
 * InvalidOperationException when no device exists.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project.Commands;
using UniformResourceName;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Properties;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Exceptions;

namespace ProjectTree.Application.Domain.Project;

internal sealed class Project : AggregateRoot<Guid>
{
	/// <summary>
	/// Target ids taken from the constructor or snapshot and written back unchanged by
	/// CreateSnapshot.
	/// </summary>
	private readonly FList<string> _targetUniqueIds;

	/// <summary>
	/// The single device component, the root of every other component. Only AddDevice and the
	/// snapshot constructor assign it.
	/// </summary>
	private Option<DeviceComponent> _deviceComponent;
	public override Guid UniqueId { get; }
	public MetaData MetaData { get; }

	/// <summary>
	/// Leaves _deviceComponent at its field default, so a project built here has no device until an
	/// AddDevice command is handled.
	/// </summary>
	internal Project(Guid uniqueId, MetaData metaData, FList<string> targetUniqueIds)
	{
		UniqueId = uniqueId;
		MetaData = metaData;
		_targetUniqueIds = targetUniqueIds;
		// Both constructors end with RegisterCommands, so a project created either way has the
		// same set of command handlers.
		RegisterCommands();
	}

	public Project(ProjectSnapshot snapshot)
	{
		_targetUniqueIds = snapshot.TargetRootComponentIds;
		UniqueId = snapshot.UniqueId;
		MetaData = snapshot.MetaData;
		// The snapshot's device, if any, is rebuilt as a live component through CreateComponent;
		// no device in the snapshot gives no device here.
		_deviceComponent = snapshot.Device
			   .Map(device => device.CreateComponent())
			   .OrElse(Prelude.None);

		RegisterCommands();
	}

	internal ProjectSnapshot CreateSnapshot()
	{
		return new ProjectSnapshot(
			UniqueId,
			MetaData,
			_deviceComponent.Map(c => c.CreateSnapshot()).OrElse(Prelude.None),
			_targetUniqueIds);
	}
	
	/// <summary>
	/// Looks the id up with GetComponentByUId, so the device itself is also found, and returns the
	/// component's Content only when the component is an IEditableComponent; anything else gives
	/// None.
	/// </summary>
	internal Option<ComponentEditorInfo> FindComponentEditorInfo(Guid componentUId)
	{
		var component = GetComponentByUId(componentUId);
		return component.Bind(component => component.AsOption<IEditableComponent>().Map(c => c.Content));
	}

	internal IEnumerable<Guid> FindConnectedComponentUIdsBy(Guid compositeComponentUId)
	{
		// Unlike the other queries this needs a device: GetOrElse throws when none is set.
		var search =
			_deviceComponent
				.GetOrElse(() => throw new InvalidOperationException())
				.FindComponentBy(compositeComponentUId);

		// The found component is cast to ICompositeProjectComponent and the ids of what
		// GetComponents returns are yielded; an id that matches nothing gives an empty sequence.
		return search.Match(
			compositeComponent =>
			{
				var composite = 
					Prelude.Some(compositeComponent)
					.Map(c => c as ICompositeProjectComponent);

				return composite.Match(
					composite => composite.GetComponents().Select(c => c.UniqueId),
					() => []);
			},
			() => []);
	}

	internal string GetDeviceModificationNameBy(Guid deviceComponentUId)
	{
		// The device must exist and its own id must equal the argument; a missing device or any
		// other id throws, so ids of child components are not accepted here.
		var search =
			_deviceComponent
				.OrElse(() => throw new InvalidOperationException())
				.Where(device => device.UniqueId == deviceComponentUId);

		return search.Match(
			device => device.ModificationName,
			() => throw new InvalidOperationException());
	}

	internal string GetDeviceModificationNameByConnectionSettings(Guid connectionSettingsUId)
	{
		// Matches on the id of the device's connection settings rather than the device id, with
		// the same throwing rules as GetDeviceModificationNameBy.
		var search =
			_deviceComponent
				.OrElse(() => throw new InvalidOperationException())
				.Where(device => device.GetConnectionSettings().UniqueId == connectionSettingsUId);

		return search.Match(
			device => device.ModificationName,
			() => throw new InvalidOperationException());
	}

	internal IEnumerable<string> GetAllProgramNames()
	{
		// Only ProgramComponent instances among the connected POU components contribute names;
		// functions and function blocks are filtered out by OfType.
		return _deviceComponent.Match(
			device => device.GetConnectedPouComponents().OfType<ProgramComponent>().Select(p => p.Name),
			() => []);
	}

	internal IEnumerable<Guid> GetAllComponentUniqueIdentificators()
	{
		// The device's own id comes first, followed by every component FindComponentsBy returns
		// for an always-true predicate. Without a device the result is empty rather than an
		// exception.
		return _deviceComponent.Match(
			device => new[] { device }.Concat(device.FindComponentsBy(_ => true)),
			() => Enumerable.Empty<NewProjectComponent>())
			.Select(c => c.UniqueId);
	}

	internal FList<BuildedProjectComponent> Build()
	{
		// Without a device the build result is an empty list, not an error.
		return _deviceComponent
			   .Map(device => device.Build())
			   .GetOrElse(() => FList.Empty);
	}

	private void RegisterCommands()
	{
		RegisterHandler<ChangeComponentFileNames>(Handle);
		RegisterHandler<AddTaskManager>(Handle);
		RegisterHandler<AddPou>(Handle);
		RegisterHandler<AddProgram>(Handle);
		RegisterHandler<AddFunction>(Handle);
		RegisterHandler<AddFunctionBlock>(Handle);
		RegisterHandler<AddTask>(Handle);
		RegisterHandler<AddDevice>(Handle);
		RegisterHandler<RenameComponent>(Handle);
		RegisterHandler<RemovePouComponent>(Handle);
		RegisterHandler<RemoveTaskComponent>(Handle);
		RegisterHandler<RemoveCommunicationComponent>(Handle);
		RegisterHandler<LinkProgramsToTask>(Handle);
		RegisterHandler<UnlinkProgramFromTask>(Handle);
		RegisterHandler<AddCommunication>(Handle);
		RegisterHandler<UpdateProgramLinkOrder>(Handle);
		RegisterHandler<AddModbusSlave>(Handle);
		RegisterHandler<AddUartInterface>(Handle);
		RegisterHandler<AddTcpServer>(Handle);
		RegisterHandler<AddModbusMaster>(Handle);
		RegisterHandler<AddModbusSlaveDevice>(Handle);
	}

	/// <summary>
	/// The device method returns the events describing the removal, and each is recorded in the
	/// order returned. A missing device or a device id that does not match the command throws.
	/// </summary>
	private void Handle(RemoveTaskComponent command)
	{
		var search = _deviceComponent
			   .OrElse(() => throw new InvalidOperationException())
			   .Where(device => device.UniqueId == command.DeviceComponentUid);

		search.Match(
			device => device.RemoveTaskComponentBy(command.ComponentUId).ForEach(RecordEvent),
			() => throw new InvalidOperationException());
	}

	private void Handle(RemovePouComponent command)
	{
		var search = _deviceComponent
				.OrElse(() => throw new InvalidOperationException())
				.Where(device => device.UniqueId == command.DeviceComponentUid);

		search.Match(
			device => device.RemovePouComponentBy(command.ComponentUId).ForEach(RecordEvent),
			() => throw new InvalidOperationException());
	}

	private void Handle(RemoveCommunicationComponent command)
	{
		var search = _deviceComponent
			   .OrElse(() => throw new InvalidOperationException())
			   .Where(device => device.UniqueId.Equals(command.DeviceComponentUid));

		search.Match(
			device => device.RemoveCommunicationComponentBy(command.ComponentUId).ForEach(RecordEvent),
			() => throw new InvalidOperationException());
	}

	private void Handle(AddTask command)
	{
		// No device id check here: the task goes to whichever device is set, and only a missing
		// device throws.
		var search = _deviceComponent.OrElse(() => throw new InvalidOperationException());

		search.Match(
			device =>
			{
				device.AddTask(command.AddingComponent);
					
				RecordEvent(
					new TaskAdded(
						command.AddingComponent.UniqueId,
						command.AddingComponent.Name,
						command.AddingComponent.Content.DisplayName,
						command.AddingComponent.Content.PluginUrn,
						command.AddingComponent.TargetComponentId,
						command.AddingComponent.FileNames,
						command.AddingComponent.GetMaxConnectableComponentsCount(),
						[..command.AddingComponent.GetLinkedPrograms()]));
			},
			() => throw new InvalidOperationException());
	}

	private void Handle(AddProgram c)
	{
		// The program is added to the device before its file names are checked, so it stays added
		// even when the invalid event is recorded. This handler, unlike AddFunction, does not
		// compare the device id.
		_deviceComponent
			.IfNone(() => throw new InvalidOperationException())
			.Tap(device => device.AddProgram(c.AddingComponent))
			.Tap(_ => 
			{
				// Invalid file names produce InvalidProgramAdded carrying a
				// ComponentFileNamesException instead of ProgramAdded; the early return keeps both
				// from being recorded.
				if (c.AddingComponent.FileNames is InvalidComponentFileNames)
				{
					RecordEvent(new InvalidProgramAdded(
						c.AddingComponent, 
						new ComponentFileNamesException(Resources.InvalidComponentFileNames)));
					return;
				}

#pragma warning disable CS0618
				// CS0618 is the obsolete-member warning; it is suppressed only around this event
				// construction.
				RecordEvent(new ProgramAdded(c.AddingComponent.CreateSnapshot()));
#pragma warning restore CS0618
			});
	}

	private void Handle(AddFunction c)
	{
		// Where turns a device with a different id into None, so a mismatched id and a missing
		// device both reach the same throw.
		_deviceComponent
			.Where(d => d.UniqueId == c.DeviceComponentUId)
			.IfNone(() => throw new InvalidOperationException())
			.Tap(device => device.AddFunction(c.AddingComponent))
			.Tap(_ => 
			{
				if (c.AddingComponent.FileNames is InvalidComponentFileNames)
				{
					RecordEvent(new InvalidFunctionAdded(
						c.AddingComponent, 
						new ComponentFileNamesException(Resources.InvalidComponentFileNames)));
					return;
				}

				RecordEvent(new FunctionAdded(
					c.AddingComponent.Name,
					c.AddingComponent.UniqueId,
					c.AddingComponent.Content,
					c.AddingComponent.FileNames));
			});
	}

	private void Handle(AddFunctionBlock c)
	{
		_deviceComponent
			.Where(d => d.UniqueId == c.DeviceComponentUId)
			.IfNone(() => throw new InvalidOperationException())
			.Tap(device => device.AddFunctionBlock(c.AddingComponent))
			.Tap(_ => 
			{
				// As with programs and functions, the block is already added when invalid file
				// names switch the recorded event to InvalidFunctionBlockAdded.
				if (c.AddingComponent.FileNames is InvalidComponentFileNames)
				{
					RecordEvent(new InvalidFunctionBlockAdded(
						c.AddingComponent, 
						new ComponentFileNamesException(Resources.InvalidComponentFileNames)));
					return;
				}

				RecordEvent(new FunctionBlockAdded(
					c.AddingComponent.Name,
					c.AddingComponent.UniqueId,
					c.AddingComponent.Content,
					c.AddingComponent.FileNames));
			});
	}

	private void Handle(AddCommunication command)
	{
		var search = 
			_deviceComponent
				.OrElse(() => throw new InvalidOperationException())
				.Where(device => device.UniqueId == command.DeviceComponentUId);

		search.Match(
			device =>
			{
				device.AddCommunication(command.Component);
				RecordEvent(new CommunicationsAdded(
					command.DeviceComponentUId, 
					command.Component.UniqueId, 
					command.Component.Name,
					command.Component.GetConnectableComponents(),
					command.Component.GetMaxConnectableComponentsCount()));
			},
			() => throw new InvalidOperationException());
	}

	private void Handle(AddUartInterface command)
	{
		var search = _deviceComponent
			   .OrElse(() => throw new InvalidOperationException())
			   .Where(device => device.UniqueId == command.DeviceComponentUId);

		search.Match(
			device => device.AddUartInterface(command.Interface, command.ModbusSlaveUId).ForEach(RecordEvent),
			() => throw new InvalidOperationException()
			);
	}
	
	private void Handle(AddTcpServer command)
	{
		var search =
			_deviceComponent
				.OrElse(() => throw new InvalidOperationException())
				.Where(device => device.UniqueId == command.DeviceComponentUId);

		search.Match(
			device =>
			{
				// The TCP server is attached under the given Modbus slave id, but the event is
				// built here from the interface rather than taken from the device.
				device.AddTcpServer(command.Interface, command.ModbusSlaveUId);
				RecordEvent(new TcpServerAdded(command.Interface.Name, command.Interface.UniqueId, command.Interface.Content));
			},
			() => throw new InvalidOperationException());
	}
	
	private void Handle(AddModbusSlave command)
	{
		var search = 
			_deviceComponent
				.OrElse(() => throw new InvalidOperationException())
				.Where(device => device.UniqueId == command.DeviceComponentUId);

		search.Match(
			device =>
			{
				device.AddModbusSlave(command.AddingComponent);
				RecordEvent(new ModbusSlaveAdded(
					command.AddingComponent.Name,
					command.AddingComponent.UniqueId,
					command.AddingComponent.Content,
					[..command.AddingComponent.GetConnectableComponents()],
					command.AddingComponent.GetMaxConnectableComponentsCount()));
			},
			() => throw new InvalidOperationException());
	}
	
	private void Handle(AddModbusMaster command)
	{
		var search = 
			_deviceComponent
				.OrElse(() => throw new InvalidOperationException())
				.Where(device => device.UniqueId == command.DeviceComponentUId);

		search.Match(
			device =>
			{
				device.AddModbusMaster(command.AddingComponent);
				RecordEvent(new ModbusMasterAdded(
					command.AddingComponent.Name,
					command.AddingComponent.UniqueId,
					command.AddingComponent.Content,
					[..command.AddingComponent.GetConnectableComponents()],
					command.AddingComponent.GetMaxConnectableComponentsCount()));
			},
			() => throw new InvalidOperationException());
	}
	
	private void Handle(AddModbusSlaveDevice command)
	{
		var search = 
			_deviceComponent
				.OrElse(() => throw new InvalidOperationException())
				.Where(device => device.UniqueId == command.DeviceComponentUId);

		search.Match(
			device =>
			{
				device.AddModbusSlaveDevice(command.AddingComponent, command.ModbusMasterUId);
				RecordEvent(new ModbusSlaveDeviceAdded(
					command.AddingComponent.Name,
					command.AddingComponent.UniqueId,
					command.AddingComponent.Content));
			},
			() => throw new InvalidOperationException());
	}

	private void Handle(LinkProgramsToTask c)
	{
		// The task is found by its own id inside the device, so no device id check is made; only a
		// missing device throws.
		_deviceComponent
			.OrElse(() => throw new InvalidOperationException())
			.Match(
				device => device.AddProgramLinksToTaskComponentBy(c.TaskComponentUId, c.ProgramLinks).ForEach(RecordEvent),
				() => throw new InvalidOperationException()
				);
	}

	private void Handle(UnlinkProgramFromTask c)
	{
		_deviceComponent
			.OrElse(() => throw new InvalidOperationException())
			.Match(
				device => device.RemoveProgramLinkFromTaskComponentBy(c.TaskComponentUId, c.ProgramLink),
				() => throw new InvalidOperationException());
	}

	private void Handle(UpdateProgramLinkOrder c)
	{
		_deviceComponent
			.OrElse(() => throw new InvalidOperationException())
			.Match(
				device => device.UpdateProgramLinkOrder(c.TaskComponentUId, c.ProgramName, c.OldOrder, c.NewOrder),
				() => throw new InvalidOperationException());
	}

	private void Handle(AddPou c)
	{
		_deviceComponent
			.OrElse(() => throw new InvalidOperationException())
			.Where(device => device.UniqueId == c.DeviceComponentUId)
			.Match(
				device =>
				{
					device.AddPou(c.Component);
					RecordEvent(new PouAdded(
						c.DeviceComponentUId, 
						c.Component.UniqueId, 
						c.Component.Name,
						c.Component.GetConnectableComponents(),
						c.Component.GetMaxConnectableComponentsCount()));
				},
				() => throw new InvalidOperationException());
	}

	private void Handle(AddTaskManager c)
	{
		_deviceComponent
			.OrElse(() => throw new InvalidOperationException())
			.Where(device => device.UniqueId == c.DeviceComponentUId)
			.Match(
				device =>
				{
					device.AddTaskManager(c.Component);
					RecordEvent(new TaskManagerAdded(
						c.DeviceComponentUId, 
						c.Component.UniqueId,
						c.Component.Name,
						c.Component.FindConnectableComponents(),
						c.Component.GetMaxConnectableComponentsCount()));
				},
				() => throw new InvalidOperationException());
	}

	private void Handle(AddDevice c)
	{
		// A device can be added only once: if one is already set the handler throws, otherwise the
		// command's component becomes the device and DeviceAdded carries its snapshot.
		_deviceComponent
			.Match(
				_ => throw new InvalidOperationException(),
				() =>
				{
					_deviceComponent = c.Component;
					RecordEvent(new DeviceAdded(c.Component.CreateSnapshot()));
				});
	}

	private void Handle(ChangeComponentFileNames c)
	{
		// The component can be the device itself or any component under it; an unknown id throws
		// InvalidOperationException.
		var search = GetComponentByUId(c.ComponentUId);
		search.Match<Option<ISavableComponent>>(
			component =>
			{
				// A component that is not an ISavableComponent ends in NotImplementedException
				// naming its type. The new file names are assigned directly and no event is
				// recorded.
				var componet = Prelude
					   .Some(component)
					   .Map(_ => component as ISavableComponent)
					   .IfNone(() => throw new NotImplementedException(
												 string.Format(Resources.NotImplementedInterface, component.GetType(), nameof(ISavableComponent))));
				return componet
					   .Tap(savable => savable.FileNames = c.FileNames);
			},
			() => throw new InvalidOperationException()
			);
	}

	private void Handle(RenameComponent command)
	{
		var search = GetComponentByUId(command.ComponentUId);

		search.Match<Option<IEditableInstanceName>>(
			component =>
			{
				// A component that does not implement IEditableInstanceName ends in
				// NotImplementedException naming its type.
				var editable =
					Prelude
						.Some(component)
						.Map(c => c as IEditableInstanceName)
						.IfNone(() => throw new NotImplementedException(
										  string.Format(Resources.NotImplementedInterface, component.GetType(), nameof(IEditableInstanceName))));

				// The option becomes None when another component under the device already has the
				// new name, compared case-sensitively with the current culture. The component
				// itself is excluded, so renaming "Main" to "Main" passes, while renaming "Aux" to
				// "Main" when "Main" exists does not.
				editable = editable.Where(_ => !_deviceComponent
											 .Match(
												 device => device.FindComponentsBy(
													 d => !d.Equals(component) && string.Equals(d.Name, command.NewName, StringComparison.CurrentCulture)),
												 () => []).Any()
										 );
				// A name clash throws ComponentNameIntersectionException with the component's
				// current name. Otherwise the rename runs and ComponentRenamed is recorded through
				// If.
				return editable
						.Match(
							editable => Prelude.Some(editable).If(
								_ => editable.ChangeInstanceName(command.NewName),
								_ => RecordEvent(new ComponentRenamed())),
							() => throw new ComponentNameIntersectionException(component.Name));
			},
			() => throw new InvalidOperationException()
			);
	}

	/// <summary>
	/// Checks the device itself first and only then searches below it with FindComponentBy, so the
	/// device's own id resolves too. Without a device the result comes from a null component
	/// converted to the Option return type.
	/// </summary>
	private Option<NewProjectComponent> GetComponentByUId(Guid componentUId)
	{
		return _deviceComponent.Match(
				device => device.AsOption<DeviceComponent>()
								.Where(d => d.UniqueId == componentUId)
								.Match(
									d => (NewProjectComponent)d,
									() => device.FindComponentBy(componentUId)
									)!,
				() => (NewProjectComponent)null!
				);
	}
}
