/*
 * Adds a new program, function or function block to the loaded project and then announces it. Each
 * public method sends an UpdateProject command to the project repository. Inside that update, the
 * target component is looked up on the project's first device target, and the matching domain
 * command runs on the project. A snapshot is then queued for serialization, with ProjectSavedEvent
 * sent once saving calls back. Programs publish PouComponentAddedEvent and
 * OpenComponentEditorTabCommand directly. Functions and function blocks publish both from
 * transactional handlers for their domain events.
 */
namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;

using FunctionalProgramming;

using MessageBus;

using JalmenexAlta.Messages.Commands;

using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;

using Urn = UniformResourceName.Urn;

internal class AddNewPouComponentService : IAddNewPouComponentService
{
    private readonly IRepositoryAgent<Project> _projectRepo;
    private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepository;
    private readonly IMessageBus _messageBus;
    /// <summary>
    /// Receives project snapshots for persisting. Every add path passes it a callback that
    /// publishes ProjectSavedEvent.
    /// </summary>
    private readonly IAgent _serializer;
    /// <summary>
    /// Supplies the transactional handlers that the function and function block paths attach to
    /// their UpdateProject commands.
    /// </summary>
    private readonly IDomainHandlers _domainHandlers;

    public AddNewPouComponentService(IRepositoryAgent<Project> projectRepo, IRepositoryAgent<DeviceTarget> deviceTargetRepository, IMessageBus messageBus, [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer, IDomainHandlers domainHandlers)
    {
        this._projectRepo = projectRepo;
        this._deviceTargetRepository = deviceTargetRepository;
        this._messageBus = messageBus;
        this._serializer = serializer;
        this._domainHandlers = domainHandlers;
    }

    /// <summary>
    /// The editor URN and display name for the new program both come from the target component, so
    /// an unknown targetComponentId fails the update instead of adding a program.
    /// </summary>
    public Task AddProgram(Guid programUId, ImmutableArray<string> fileNames, string targetComponentId, string instanceName)
    {
        return _projectRepo.Send(new UpdateProject(option =>
        {
            // An absent project reaches the throwing lambda, so the update ends with
            // InvalidOperationException and nothing is added.
            Option<Project> projectOption = option.IfNone(() => throw new InvalidOperationException());

            // Only the head of DeviceTargetUIds is searched, so components of any later device
            // target cannot be found here.
            return projectOption.Map(project => 
                this.LoadTargetComponent(project.MetaData.DeviceTargetUIds.Head, targetComponentId)
                    .IfNone(() => throw new InvalidOperationException())
                    .Map(targetComponent => 
                        this.AddProgramToProject(project, programUId, fileNames, targetComponent, instanceName)));
        }));
    }

    /// <summary>
    /// Unlike AddProgram, this path does not send the added and open-tab messages itself. They come
    /// from the FunctionAdded handler registered alongside this update.
    /// </summary>
    public Task AddFunction(Guid functionUId, ImmutableArray<string> fileNames, string targetComponentId, string instanceName, Guid deviceUId)
    {
        return _projectRepo.Send(
            new UpdateProject(
                option =>
                {
                    Option<Project> projectOption = option.IfNone(() => throw new InvalidOperationException());

                    // The two Tap steps run in order. AddFunction executes first, so the snapshot
                    // taken for serialization already contains the new function.
                    return projectOption.Map(
                        project =>
                            LoadTargetComponent(project.MetaData.DeviceTargetUIds.Head, targetComponentId)
                                .IfNone(() => throw new InvalidOperationException())
                                .Tap(
                                    component => project.Execute(
                                        new AddFunction(
                                            deviceUId,
                                            new FunctionComponent(
                                                functionUId,
                                                new ComponentEditorInfo(Urn.FromNss(component.EditorPluginName), component.GetDisplayName()),
                                                instanceName,
                                                component.Id,
                                                ComponentFileNames.From(fileNames)))))
                                .Tap(_ => _serializer.Send(new ProjectSerializer.Serialize(project.CreateSnapshot(), () => _messageBus.Send(new ProjectSavedEvent())))));
                },
                _domainHandlers.RegisterTransactionalHandler<FunctionAdded>(HandleFunctionAdded())));
    }

    /// <summary>
    /// Mirrors AddFunction step for step, with AddFunctionBlock, FunctionBlockComponent and a
    /// FunctionBlockAdded handler in their places.
    /// </summary>
    public Task
        AddFunctionBlock(Guid functionBlockUId, ImmutableArray<string> fileNames, string targetComponentId, string instanceName, Guid deviceUId)
    {
        return _projectRepo.Send(
            new UpdateProject(
                option =>
                {
                    Option<Project> projectOption = option.IfNone(() => throw new InvalidOperationException());

                    return projectOption.Map(
                        project =>
                            LoadTargetComponent(project.MetaData.DeviceTargetUIds.Head, targetComponentId)
                                .IfNone(() => throw new InvalidOperationException())
                                .Tap(
                                    component => project.Execute(
                                        new AddFunctionBlock(
                                            deviceUId,
                                            new FunctionBlockComponent(
                                                functionBlockUId,
                                                new ComponentEditorInfo(Urn.FromNss(component.EditorPluginName), component.GetDisplayName()),
                                                instanceName,
                                                component.Id,
                                                ComponentFileNames.From(fileNames)))))
                                .Tap(_ => _serializer.Send(new ProjectSerializer.Serialize(project.CreateSnapshot(), () => _messageBus.Send(new ProjectSavedEvent())))));
                },
                _domainHandlers.RegisterTransactionalHandler<FunctionBlockAdded>(HandleFunctionBlockAdded())));
    }

    /// <summary>
    /// Builds the handler for FunctionAdded. It sends the PouComponentAddedEvent, tagged
    /// PouType.Function, and the open-editor command together and finishes when both sends finish.
    /// The event supplies the id, name, display name and plugin URN.
    /// </summary>
    private Func<FunctionAdded, Task> HandleFunctionAdded()
    {
        return ev => Task.WhenAll(
            _messageBus.Send(
                new PouComponentAddedEvent(
                    ev.UniqueId,
                    PouType.Function,
                    ev.Name,
                    ev.Content.DisplayName,
                    ev.Content.PluginUrn)),
            _messageBus.Send(new OpenComponentEditorTabCommand(ev.Content.PluginUrn, ev.UniqueId)));
    }

    /// <summary>
    /// The same as HandleFunctionAdded, except that it handles FunctionBlockAdded and tags the
    /// event PouType.FunctionBlock.
    /// </summary>
    private Func<FunctionBlockAdded, Task> HandleFunctionBlockAdded()
    {
        return ev => Task.WhenAll(
            _messageBus.Send(
                new PouComponentAddedEvent(
                    ev.UniqueId,
                    PouType.FunctionBlock,
                    ev.Name,
                    ev.Content.DisplayName,
                    ev.Content.PluginUrn)),
            _messageBus.Send(new OpenComponentEditorTabCommand(ev.Content.PluginUrn, ev.UniqueId)));
    }

    /// <summary>
    /// Asks the device target repository for the target, then searches it for the component. A
    /// missing target or a missing component both throw InvalidOperationException. Callers still
    /// call IfNone on the result, but that never sees an empty value from this method.
    /// </summary>
    private Task<Option<Component>> LoadTargetComponent(string targetUniqueId, string targetComponentId)
    {
        return _deviceTargetRepository.Ask(new DeviceTargetRepository.LoadDeviceTargetByUniqueId(targetUniqueId)).AsOption()
            .IfNone(() => throw new InvalidOperationException())
            .Map(target => target.FindComponentById(targetComponentId))
            .GetOrElse(() => throw new InvalidOperationException());
    }

    /// <summary>
    /// Builds the program component inline and runs three steps on it in order. AddProgram executes
    /// first, then the added and open-tab messages are sent together, and finally the snapshot is
    /// serialized. Ignore drops the component so only a Task is returned.
    /// </summary>
    private Task AddProgramToProject(Project project, Guid componentUId, ImmutableArray<string> fileNames, Component targetComponent, string programName)
    {
        // Wrapping the component in Some lets Tap run each side effect against the same instance
        // while passing it unchanged to the next step.
        return Prelude.Some(
                          new ProgramComponent(
                              componentUId,
                              new ComponentEditorInfo(Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()),
                              programName,
                              targetComponent.Id,
                              ComponentFileNames.From(fileNames)))
                      .Tap(
                          programComponent => project.Execute(
                              new AddProgram(programComponent)))
                      .Tap(
                          programComponent => Task.WhenAll(
                              _messageBus.Send(
                                  new PouComponentAddedEvent(
                                      programComponent.UniqueId,
                                      PouType.Program,
                                      programComponent.Name,
                                      programComponent.Content.DisplayName,
                                      programComponent.Content.PluginUrn)),
                              _messageBus.Send(new OpenComponentEditorTabCommand(programComponent.Content.PluginUrn, programComponent.UniqueId))))
                      .Tap(
                          _ => _serializer.Send(
                              new ProjectSerializer.Serialize(
                                  project.CreateSnapshot(),
                                  () => _messageBus.Send(new ProjectSavedEvent()))))
                      .Ignore();
    }
}
