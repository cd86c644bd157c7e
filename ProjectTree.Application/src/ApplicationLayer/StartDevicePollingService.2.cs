/*
 * When connection settings are applied, loads the single project and asks device communication,
 * over the message bus, to start polling with the supplied login, password, address and port.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using DeviceCommunication.Messages.Commands;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using FunctionalProgramming;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class StartDevicePollingService : BaseAgent
{
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly IMessageBus _messageBus;
    private readonly IAgent<Exception> _errorHandler;
    
    public StartDevicePollingService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Domain.Project.Project> projectRepository, IMessageBus messageBus) : base(errorHandler, logAgent)
    {
        _projectRepository = projectRepository;
        _messageBus = messageBus;
        _errorHandler = errorHandler;

        RegisterHandler<ConnectionSettingsApplied>(Handle);
    }

    /// <summary>
    /// The target device is the first entry (Head) of the project's DeviceTargetUIds and
    /// DeviceTargetVersions, and its modification name is looked up by the UId of the connection
    /// settings component.
    /// </summary>
    private async Task Handle(ConnectionSettingsApplied c)
    {
        // If no project is loaded, InvalidOperationException is thrown and no polling command is
        // sent; the header is completed by the Finally step at the end of the chain.
        await _projectRepository.Ask(LoadSingleProject.Instance)
            .AsOption()
            .IfNone(() => throw new InvalidOperationException())
            .Tap(async project => await _messageBus.Send(new StartDevicePollingCommand(c.Login, c.Password, c.IpAddress, c.Port,
                project.MetaData.DeviceTargetUIds.Head, project.MetaData.DeviceTargetVersions.Head, 
                project.GetDeviceModificationNameByConnectionSettings(c.ConnectionSettingsComponentUId))))
            .Finally(() => c.Header.Complete());
    }
}
