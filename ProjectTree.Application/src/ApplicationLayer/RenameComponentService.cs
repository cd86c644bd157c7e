/*
 * Renames a project component in two stages. First, the plugin named by a URN is asked over the
 * message bus to rename it, and only its reply leads to a change in the stored project. A
 * successful reply sends the repository an update that applies the new name and file names, along
 * with a ComponentRenamed handler. That handler publishes the name change, may reopen the editor
 * tab, and then saves the project. The caller's return channel and completion header are passed
 * through every step, so the result is reported and the header completed at the end of whichever
 * path runs.
 */
using System;
using System.Threading.Tasks;
using ProjectTree.Application.Common;
using ProjectTree.Application.Domain.Exceptions;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using FunctionalProgramming;
using UniformResourceName;
using MessageBus;
using ProjectTree.Application.Messages.ProjectRepository;
using AgentModel;
using AgentModel.Contract;
using ProjectTree.Application.Domain.ProjectServices;
using ProjectTree.Messages.Events;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using JalmenexAlta.Messages.Commands;
using ProjectTree.Application.Messages.ProjectSerializer;
using PluginsBridge.Messages;
using AgentModel.Messages;
using ProjectTree.Application.Domain;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class RenameComponentService : BaseAgent
{
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly IAgent _projectSerializer;
    private readonly IMessageBus _messageBus;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IAgent<Exception> _errorHandler;
    /// <summary>
    /// Builds the header and the one-shot reply channel that route the plugin's
    /// RenameComponentResult back into this service.
    /// </summary>
    private readonly IReturnAddress _returnAddress;
    
    public RenameComponentService(
        IAgent<Exception> errorHandler,
        IRepositoryAgent<Domain.Project.Project> projectRepository,
        [InjectAgent(InjectingAgentType.Serializer)] IAgent projectSerializer,
        IMessageBus messageBus, 
        IDomainHandlers domainHandlers, 
        IReturnAddress returnAddress) : base(errorHandler)
    {
        _errorHandler = errorHandler;
        _projectRepository = projectRepository;
        _projectSerializer = projectSerializer;
        _messageBus = messageBus;
        _domainHandlers = domainHandlers;
        _returnAddress = returnAddress;
        RegisterHandler<Messages.RenameComponent>(Handle);
    }
    
    private Task Handle(Messages.RenameComponent c)
    {
        // The request's own header and return channel are passed along unchanged, so they are the
        // ones reported on and completed after the plugin round trip and the save.
        return SendRenameCommand(c.Header, c.ComponentUId, c.NewName, c.PluginUrn, c.ReturnChannel);
    }

    private Task SendRenameCommand(CompletionHeader header, Guid componentUId, string newName, Urn pluginUrn,
        IMessageChannel<ProjectTree.Messages.CommandResults.RenameComponentResult> returnChannel)
    {
        // Each send creates a fresh single-message channel whose callback captures the plugin URN,
        // header and return channel; the same method is reused to send another rename after a name
        // clash.
        return _messageBus.Send(new RenameComponentCommand(
            _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<RenameComponentResult>(r => Handle(r, pluginUrn, header, returnChannel))),
            componentUId, 
            pluginUrn, 
            newName));
    }
    
    /// <summary>
    /// A failed plugin result is reported as a failure and completes the header; the project keeps
    /// its old name and no save is started.
    /// </summary>
    private async Task Handle(RenameComponentResult result, Urn pluginUrn, CompletionHeader header,
        IMessageChannel<ProjectTree.Messages.CommandResults.RenameComponentResult> returnChannel)
    {
        if (result.IsFailure)
        {
            await returnChannel.Send(ProjectTree.Messages.CommandResults.RenameComponentResult.AsFailure());
            header.Complete();
            return;
        }
        // The update delegate and the ComponentRenamed handler both use the name and file names
        // from the plugin's result, not the name in the original request, so the result's values
        // are what the project records and announces.
        await _projectRepository.Send(new UpdateProject(project => UpdateProject(project, result.ComponentUId, ComponentFileNames.From(result.FileNames), pluginUrn, 
                result.Name, header, returnChannel), 
            _domainHandlers.RegisterHandler<ComponentRenamed>(_ => HandleComponentRenamed(result.ComponentUId, result.Name, pluginUrn, result.HasUnsavedChanges,
                header, returnChannel))));
    }

    private Task UpdateProject(Option<Domain.Project.Project> project, Guid componentUId, ComponentFileNames fileNames, Urn pluginUrn, string newName, CompletionHeader header,
        IMessageChannel<ProjectTree.Messages.CommandResults.RenameComponentResult> returnChannel)
    {
        // A missing project throws InvalidOperationException rather than reporting a failure on
        // the return channel.
        return project.Match(async p =>
        {
            try
            {
                // File names are changed only after the rename command succeeds; if it throws, the
                // second command does not run.
                p.Execute(new Domain.Project.Commands.RenameComponent(componentUId, newName));
                p.Execute(new ChangeComponentFileNames(componentUId, fileNames));
            }
            catch (ComponentNameIntersectionException e)
            {
                // On a name clash the exception's message is sent to the plugin as the new name,
                // which starts another round trip; the header and return channel are handed on, so
                // this path neither reports nor completes anything itself.
                await SendRenameCommand(header, componentUId, e.Message, pluginUrn, returnChannel);
                return;
            }
        }, () => throw new InvalidOperationException());
    }

    private async Task HandleComponentRenamed(Guid componentUId, string newName, Urn pluginUrn,
        bool hasUnsavedChanges, CompletionHeader header, IMessageChannel<ProjectTree.Messages.CommandResults.RenameComponentResult> returnChannel)
    {
        await _messageBus.Send(new ComponentNameChangedEvent(newName, componentUId, pluginUrn));
        if (hasUnsavedChanges)
        {
            // The editor tab is reopened only when the plugin's result says the component has
            // unsaved changes.
            await _messageBus.Send(new OpenComponentEditorTabCommand(pluginUrn, componentUId));
        }
        // The project is saved after every successful rename. ProjectSavedEvent is raised, and the
        // success reported and the header completed, only once the serializer calls back.
        await _projectRepository.Send(new SerializeProject(snapshot =>
            _projectSerializer.Send(new Serialize(snapshot, async () =>
            {
                await _messageBus.Send(new ProjectSavedEvent());
                await returnChannel.Send(ProjectTree.Messages.CommandResults.RenameComponentResult.AsSuccess());
                header.Complete();
            }))));
    }
}
