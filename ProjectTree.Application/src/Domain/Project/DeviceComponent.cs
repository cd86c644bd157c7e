/*
 * Models one controller device that optionally owns three parts: a program-unit container, a
 * communications tree and a task manager. Each part starts empty and can be set only once. Most
 * mutators pass work to one of these parts and throw InvalidOperationException when it is absent.
 * Operations that change program-to-task links or program names return domain events as FList
 * values. Some of those events come from checking whether a program instance name is still
 * referenced by any task link. Snapshots round-trip the whole state through the second
 * constructor, and Build flattens the device and its present parts into build entries.
 */
using System.Text.Json.Serialization;
using FunctionalProgramming;
using System;
using System.Collections.Generic;
using System.Linq;
using UniformResourceName;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Exceptions;
using ProjectTree.Application.Domain.Project.ModbusMaster;
using ProjectTree.Application.Domain.Project.ModbusMaster.Serial;
using ProjectTree.Application.Domain.Project.ModbusMaster.Tcp;
using ProjectTree.Application.Domain.Project.ModbusSlave;
using ProjectTree.Application.Properties;
using AgentModel;
using AgentModel.Contract;

namespace ProjectTree.Application.Domain.Project;

/// <summary>
/// Besides the three optional parts, the device holds identity data, connection settings and a
/// visual connector id, which are fixed at construction.
/// </summary>
internal sealed class DeviceComponent : NewProjectComponent, IEditableComponent, IEditableInstanceName, ISavableComponent
{
	/// <summary>
	/// Becomes the plugin URN of Content in the primary constructor, and Build emits it for the
	/// device entry.
	/// </summary>
	internal static readonly Urn PluginUrn = Urn.FromNss( "device_settings_editor.plugin" );
	internal static readonly Urn ConnectionSettingsPluginUrn = Urn.FromNss( "device_connection_settings_editor.plugin" );
	/// <summary>
	/// Required by the primary constructor, which rejects null, empty or whitespace values. It is
	/// carried unchanged into snapshots and the device's build entry.
	/// </summary>
	private readonly string _targetComponentId;
	private readonly ConnectionSettingsComponent _connectionSettings;
	private readonly string _visualConnectorId;

	internal string ModificationId { get; }
	public string TargetUniqueId { get; }
	public ComponentEditorInfo Content { get; }
	public ComponentFileNames FileNames { get; set; }

	/// <summary>
	/// The three parts below start as None and are filled either by their Add methods or from a
	/// snapshot.
	/// </summary>
	private Option<PouComponent> _pouComponent = Prelude.None;
	private Option<CommunicationsComponent> _communicationComponent = Prelude.None;
	private Option<TaskManagerComponent> _taskManager = Prelude.None;

	/// <summary>
	/// Creates a device with no program units, communications or task manager, so the matching Add
	/// methods must run before any call that needs those parts.
	/// </summary>
	public DeviceComponent( Guid uniqueId, ComponentFileNames fileNames, string instanceName, string displayName,
		ConnectionSettingsComponent connectionSettings, string targetComponentId, string modificationId,
		string targetUniqueId, string visualConnectorId )
		: base( uniqueId, instanceName )
	{
		if ( string.IsNullOrWhiteSpace( targetComponentId ) )
			throw new ArgumentNullException();

		Content = new ComponentEditorInfo( PluginUrn, displayName );
		FileNames = fileNames;
		_targetComponentId = targetComponentId;
		ModificationId = modificationId;
		TargetUniqueId = targetUniqueId;
		_connectionSettings = connectionSettings;
		_visualConnectorId = visualConnectorId;
	}

	/// <summary>
	/// Rebuilds each present part from its nested snapshot via CreateComponent. Parts missing from
	/// the snapshot stay None, and connection settings are rebuilt from their own snapshot.
	/// </summary>
	public DeviceComponent( DeviceComponentSnapshot snapshot ) : base( snapshot.UniqueId, snapshot.InstanceName )
	{
		TargetUniqueId = snapshot.TargetUniqueId;
		ModificationId = snapshot.ModificationId;
		FileNames = snapshot.FileNames;
		Content = snapshot.Content;
		_targetComponentId = snapshot.TargetComponentId;
		_pouComponent = snapshot.PouComponent.Map( pou => pou.CreateComponent() )
			.OrElse( Prelude.None );
		_taskManager = snapshot.TaskManagerComponent.Map( taskManager => taskManager.CreateComponent() )
			.OrElse( Prelude.None );
		_communicationComponent = snapshot.CommunicationComponent.Map( communication => communication.CreateComponent() )
			.OrElse( Prelude.None );
		_connectionSettings = new ConnectionSettingsComponent( snapshot.ConnectionSettings );
		_visualConnectorId = snapshot.VisualConnectorId;
	}

	/// <summary>
	/// Lazily searches the communications tree, then the task manager, then the program units, and
	/// yields matches in that order. Absent parts contribute nothing.
	/// </summary>
	internal IEnumerable<NewProjectComponent> FindComponentsBy( Func<NewProjectComponent, bool> predicate ) =>
		Enumerable.Concat( Enumerable.Concat( FindComponentsBy( predicate, _communicationComponent ),
			FindComponentsBy( predicate, _taskManager ) ), FindComponentsBy( predicate, _pouComponent ) );

	/// <summary>
	/// Looks in each part in turn and moves to the next only when the previous one yields nothing.
	/// SingleOrDefault throws if one part holds more than one component with the same id.
	/// </summary>
	internal Option<NewProjectComponent> FindComponentBy( Guid componentUId ) =>
		FindComponentsBy<CommunicationsComponent>( component => component.UniqueId == componentUId, _communicationComponent )
			.SingleOrDefault().AsOption()
			.OrElse( () => FindComponentsBy<TaskManagerComponent>( component => component.UniqueId == componentUId,
					_taskManager )
				.SingleOrDefault().AsOption() )
			.OrElse( () =>
				FindComponentsBy<PouComponent>( component => component.UniqueId == componentUId, _pouComponent )
					.SingleOrDefault() );

	internal ConnectionSettingsComponent GetConnectionSettings() => _connectionSettings;


	/// <summary>
	/// The local iterator is deferred, so the predicate runs only when the result is enumerated. It
	/// tests the part root first, then recurses through the root's own FindComponentsBy if it is
	/// composite.
	/// </summary>
	private static IEnumerable<NewProjectComponent> FindComponentsBy<TComposite>( Func<NewProjectComponent, bool> predicate,
		Option<TComposite> composite ) where TComposite : NewProjectComponent =>
		composite.Match( comp =>
		{
			IEnumerable<NewProjectComponent> GetEnumerator() 
			{
				if ( predicate( comp ) )
					yield return comp;

				if ( comp is ICompositeProjectComponent composite ) 
					foreach ( var component in composite.FindComponentsBy( predicate ) )
					{
						yield return component;
					}
			}

			return GetEnumerator();
		}, () => Array.Empty<NewProjectComponent>() );

	public FList<DomainEvent> ChangeInstanceName( string name )
	{
		// Uses a culture-sensitive comparison, so an equal name yields an empty list and no event.
		if ( string.Equals( InstanceName, name, StringComparison.CurrentCulture ) )
			return FList<DomainEvent>.Empty;

		InstanceName = name;

		DomainEvent result = new ComponentInstanceNameChanged( UniqueId, InstanceName );
		return FList<DomainEvent>.Empty.AddFirst( result );
	}

	public FList<DomainEvent> ChangeFileNames( ComponentFileNames fileNames )
	{
		// Unchanged file names produce no event. Otherwise the event carries a snapshot taken
		// after the new names are assigned.
		if ( FileNames == fileNames )
			return FList<DomainEvent>.Empty;

		FileNames = fileNames;

		DomainEvent result = new ComponentRenamed( CreateSnapshot() );
		return FList<DomainEvent>.Empty.AddFirst( result );
	}

	/// <summary>
	/// Absent parts become None inside the snapshot, which the snapshot constructor turns back into
	/// None.
	/// </summary>
	public override DeviceComponentSnapshot CreateSnapshot() =>
		new(
			UniqueId,
			Content,
			InstanceName,
			FileNames,
			_targetComponentId,
			_communicationComponent.Map( c => c.CreateSnapshot() ),
			ModificationId,
			TargetUniqueId,
			_connectionSettings.CreateSnapshot(),
			_pouComponent.Map( p => p.CreateSnapshot() ),
			_taskManager.Map( t => t.CreateSnapshot() ),
			_visualConnectorId
		);

	internal void AddPou( PouComponent component )
	{
		// Program units may be attached only once; a second call throws instead of replacing the
		// existing container.
		_pouComponent.Match( _ =>
		{
			throw new InvalidOperationException();
		}, () => _pouComponent = component );
	}

	/// <summary>
	/// Requires both program units and a task manager, and throws InvalidOperationException if
	/// either is missing.
	/// </summary>
	internal FList<DomainEvent> AddProgram( ProgramComponent component )
	{
		return _pouComponent
			.ThrowIfNone<InvalidOperationException>()
			.Tap( pou => pou.AddProgram( component ) )
			.Map( _ => component.CreateSnapshot() )
			.Map( snapshot =>
			{
				// The program has already been added to the container by this point. Invalid file
				// names are reported as an event carrying an exception, not thrown.
				if ( snapshot.FileNames is InvalidComponentFileNames )
					return FList<DomainEvent>.Empty.AddFirst(
						new InvalidProgramAdded( snapshot,
							new ComponentFileNamesException( Resources.InvalidComponentFileNames ) ) );

				// Task links refer to programs by instance name, so a newly added program may
				// already be linked. Example: a task linking "Main" makes adding a program named
				// "Main" report true.
				return _taskManager.ThrowIfNone<InvalidOperationException>()
					.Map( taskManager => taskManager.HasLinksForProgramInstanceName( component.InstanceName ) )
					.Map( hasLinksFromTasks => FList<DomainEvent>.Empty.AddFirst(
						new ProgramAdded( snapshot, hasLinksFromTasks ) ) )
					.Unwrap();
			} )
			.Unwrap();
	}

	internal void AddFunction( FunctionComponent component )
	{
		_pouComponent.Match( pou => pou.AddFunction( component ), () => throw new InvalidOperationException() );
	}

	internal void AddFunctionBlock( FunctionBlockComponent component )
	{
		_pouComponent.Match( pou => pou.AddFunctionBlock( component ), () => throw new InvalidOperationException() );
	}

	/// <summary>
	/// Throws when no program-unit container exists, whereas communication removal below returns no
	/// events.
	/// </summary>
	internal IEnumerable<DomainEvent> RemovePouComponentBy( Guid componentUId ) =>
		_pouComponent.Match( pou => pou.RemoveComponentBy( componentUId ), () => throw new InvalidOperationException() );

	/// <summary>
	/// Returns an empty sequence instead of throwing when program units are absent.
	/// </summary>
	internal IEnumerable<NewProjectComponent> GetConnectedPouComponents() =>
		_pouComponent.Match( pou => pou.FindComponentsBy( _ => true ), () => Array.Empty<NewProjectComponent>() );

	public void AddTcpSlave( ModbusMaster.Tcp.SlaveComponent component, Guid parentComponentUId )
	{
		// Every communication mutator below requires the communications part and throws
		// InvalidOperationException when it has not been added.
		_communicationComponent.GetOrElse( () => throw new InvalidOperationException() )
			.AddTcpSlave( component, parentComponentUId );
	}

	internal IEnumerable<DomainEvent> AddModbusUartInterface( ModbusSlave.UartInterface uart, Guid parentComponentUId ) =>
		_communicationComponent.Match( communication => communication.AddModbusUartInterface( uart, parentComponentUId ),
			() => throw new InvalidOperationException() );

	internal void AddTcpServer( ModbusSlave.TcpServerInterface tcp, Guid parentComponentUId )
	{
		_communicationComponent.Match( communication => communication.AddTcpServer( tcp, parentComponentUId ),
			() => throw new InvalidOperationException() );
	}

	internal void AddTcpMaster( ModbusMaster.Tcp.MasterComponent component )
	{
		_communicationComponent.Match( communication => communication.AddTcpMaster( component ),
			() => throw new InvalidOperationException() );
	}

	internal void AddSerialMaster( ModbusMaster.Serial.MasterComponent component )
	{
		_communicationComponent.Match( communication => communication.AddSerialMaster( component ),
			() => throw new InvalidOperationException() );
	}

	internal void AddModbusSlave( ModbusSlave.SlaveComponent component )
	{
		_communicationComponent.Match( communication => communication.AddModbusSlave( component ),
			() => throw new InvalidOperationException() );
	}

	internal IEnumerable<NewProjectComponent> GetConnectedCommunicationComponents() =>
		_communicationComponent.Match( communication => communication.FindComponentsBy( _ => true ),
			() => Array.Empty<NewProjectComponent>() );

	internal void AddCommunication( CommunicationsComponent component )
	{
		_communicationComponent.Match( _ =>
		{
			throw new InvalidOperationException();
		}, () => _communicationComponent = component );
	}

	/// <summary>
	/// A missing communications part is treated as nothing to remove.
	/// </summary>
	internal IEnumerable<DomainEvent> RemoveCommunicationComponentBy( Guid componentUId ) =>
		_communicationComponent.Match( communication => communication.RemoveComponentBy( componentUId ),
			() => Array.Empty<DomainEvent>() );

	internal IEnumerable<DomainEvent> AddSerialUartInterface( ModbusMaster.Serial.UartInterface uart, Guid masterComponentUId,
		FList<string> connectionGroups ) =>
		_communicationComponent.Match(
			communication => communication.AddSerialUartInterface( uart, masterComponentUId, connectionGroups ),
			() => throw new InvalidOperationException() );

	internal IEnumerable<DomainEvent> AddSerialSlave( ModbusMaster.Serial.SlaveComponent slave, Guid masterComponentUId,
		FList<string> connectionGroups ) =>
		_communicationComponent.Match(
			communication => communication.AddSerialSlave( slave, masterComponentUId, connectionGroups ),
			() => throw new InvalidOperationException() );


	internal void AddTaskManager( TaskManagerComponent component )
	{
		// Like AddPou, this accepts only the first task manager and throws on a second call.
		_taskManager.Match( _ =>
		{
			throw new InvalidOperationException();
		}, () => _taskManager = component );
	}

	internal void AddTask( TaskComponent component )
	{
		_taskManager.Match(
			taskManager => taskManager.AddTask( component ),
			() => throw new InvalidOperationException() );
	}

	/// <summary>
	/// First collects the distinct program instance names linked to the task, case-insensitively,
	/// then removes the task and prepends its removal events. The Distinct projection is enumerated
	/// only in the last step, after removal. Each name is then checked against the remaining links.
	/// Example: links "Main" and "MAIN" give one name, and if no other task links it, every program
	/// with that name yields ProgramUnlinkedFromAllTasks.
	/// </summary>
	internal IEnumerable<DomainEvent> RemoveTaskComponentBy( Guid componentUId ) =>
		Prelude.Some( FList<DomainEvent>.Empty )
			.Bind( resultEvents => _taskManager.ThrowIfNone<InvalidOperationException>().Bind( taskManager =>
				Prelude.Some()
					.Map( _ => taskManager.FindProgramLinksByTaskUId( componentUId ) )
					.Map( linksToRemove => linksToRemove
						.Select( link => link.ProgramInstanceName )
						.Distinct( StringComparer.OrdinalIgnoreCase ) )
					.Tap( _ => { resultEvents = resultEvents.AddRangeFirst( taskManager.RemoveComponentBy( componentUId ).ToFList() ); } )
					.Map( programInstanceNames => resultEvents = resultEvents.AddRangeFirst( programInstanceNames.SelectMany( programInstanceName => 
							AnalyzeLinkToProgramExistence( programInstanceName, taskManager ) ).ToFList() ) ) ) )
			.Unwrap();

	internal IEnumerable<NewProjectComponent> GetConnectedTaskManagerComponents() =>
		_taskManager.Match( taskManager => taskManager.FindComponentsBy( _ => true ),
			() => Array.Empty<NewProjectComponent>() );

	internal FList<DomainEvent> LinkProgramsToTask( FList<ProgramLink> programLinks, Guid taskComponentUId )
	{
		// Link validation and events come entirely from the task manager; this only ensures one
		// exists.
		return _taskManager
			.ThrowIfNone<InvalidOperationException>()
			.Map( taskManager => taskManager.LinkProgramsToTask( taskComponentUId, programLinks ) )
			.Unwrap();
	}

	internal FList<DomainEvent> UnlinkProgramFromTask( ProgramLink programLink, Guid taskComponentUId )
	{
		// The link-existence check must run after the unlink, so it sees whether any other task
		// still references the program.
		return Prelude.Some( FList<DomainEvent>.Empty ).Bind( events => _taskManager
			.ThrowIfNone<InvalidOperationException>()
			.Tap( taskManager => events = events.AddRangeFirst( taskManager.UnlinkProgramFromTask( taskComponentUId, programLink ) ) )
			.Map( taskManager => events = events.AddRangeFirst( AnalyzeLinkToProgramExistence( programLink.ProgramInstanceName, taskManager ) ) )
		).Unwrap();
	}

	/// <summary>
	/// Returns an empty list when any task still links the name. Otherwise it emits one event per
	/// program with that instance name, which needs the program-unit container.
	/// </summary>
	private FList<ProgramUnlinkedFromAllTasks> AnalyzeLinkToProgramExistence( string programInstanceName,
		TaskManagerComponent taskManager )
	{
		return Prelude.Some()
			.Where( _ => !taskManager.HasLinksForProgramInstanceName( programInstanceName ) )
			.Bind( _ => _pouComponent.ThrowIfNone<InvalidOperationException>()
				.Map( pouComponent => pouComponent.GetProgramComponentUIdByInstanceName( programInstanceName ) )
				.Map( programUIds =>
					programUIds.Select( guid => new ProgramUnlinkedFromAllTasks( guid ) ) ) )
			.OrElse( () => FList<ProgramUnlinkedFromAllTasks>.Empty )
			.Unwrap();
	}

	internal void UpdateProgramLinkOrder( Guid taskComponentUId, string programName, int oldOrder, int newOrder ) =>
		_taskManager.Match( taskManager => taskManager.UpdateProgramLinkOrder( taskComponentUId, programName, oldOrder,
			newOrder ), () => throw new InvalidOperationException() );

	/// <summary>
	/// An id equal to the device's own renames the device itself. Any other id must resolve to a
	/// child, or InvalidOperationException is thrown.
	/// </summary>
	internal FList<DomainEvent> ChangeComponentInstanceNameBy( Guid componentUId, string newInstanceName ) =>
		Prelude.Some().Where( _ => UniqueId == componentUId ).Match(
			_ => ChangeInstanceName( newInstanceName ),
			() => FindComponentBy( componentUId ).ThrowIfNone<InvalidOperationException>().Map( component =>
			{
				// Programs need the task manager because renaming can change whether the program
				// is referenced by any task link.
				if ( component is ProgramComponent program )
					return ChangeProgramInstanceName( program, newInstanceName, _taskManager.Unwrap() );
				
				if ( component is IEditableInstanceName editableComponent )
					return editableComponent.ChangeInstanceName( newInstanceName );
				

				// Children that cannot be renamed cause NotImplementedException, not a silent
				// no-op.
				throw new NotImplementedException( string.Format(Resources.NotImplementedInterface, component.GetType(),
						nameof(IEditableInstanceName) ) );
			} ).Unwrap() );

	/// <summary>
	/// Compares link presence for the old and new names. Renaming linked "Main" to unlinked "Aux"
	/// gives (true, false) and an unlinked event; the reverse gives a linked event; equal presence
	/// gives no link event. The program's own rename events are always prepended, even when the
	/// names are equal.
	/// </summary>
	private static FList<DomainEvent> ChangeProgramInstanceName( ProgramComponent program, string newInstanceName,
		TaskManagerComponent taskManager ) =>
		Prelude.Some()
			.Where( _ => !string.Equals( program.InstanceName, newInstanceName, StringComparison.CurrentCulture ) )
			.Map( _ => ( containsLinksWithOldName: taskManager.HasLinksForProgramInstanceName( program.InstanceName ),
				containsLinksWithNewName: taskManager.HasLinksForProgramInstanceName( newInstanceName ) ) )
			.Bind( tuple => tuple switch
			{
				( true, true ) or ( false, false ) => Option<DomainEvent>.None,
				( true, false ) => Prelude.Some<DomainEvent>( new ProgramUnlinkedFromAllTasks( program.UniqueId ) ),
				( false, true ) => Prelude.Some<DomainEvent>( new ProgramLinkedToAtLeastOneTask( program.UniqueId ) )
			} )
			.Map( ev => FList<DomainEvent>.Empty.AddFirst( ev ) )
			.OrElse( FList<DomainEvent>.Empty )
			.Map( events => events.AddRangeFirst( program.ChangeInstanceName( newInstanceName ) ) )
			.Unwrap();

	/// <summary>
	/// The device entry is added first. Entries from program units, communications and the task
	/// manager are then added in that order, and absent parts are skipped.
	/// </summary>
	internal FList<BuildedProjectComponent> Build() =>
		Prelude.Some( FList<BuildedProjectComponent>.Empty )
			.Map( list => list.AddFirst( new BuildedProjectComponent( UniqueId, Content.PluginUrn, _targetComponentId,
				Prelude.None, _visualConnectorId ) ) )
			.Bind( list => _pouComponent.Map( communicationsComponent =>
				list.AddRangeFirst( communicationsComponent.Build() ) ).OrElse( list ) )
			.Bind( list => _communicationComponent.Map( communicationsComponent =>
				list.AddRangeFirst( communicationsComponent.Build() ) ).OrElse( list ) )
			.Bind( list => _taskManager.Map( communicationsComponent =>
				list.AddRangeFirst( communicationsComponent.Build() ) ).OrElse( list ) )
			.Unwrap();
}
