/*
 * Starts device polling each time connection settings are applied. The single
 * ConnectionSettingsApplied handler asks the project repository for the current project and throws
 * InvalidOperationException when none comes back. It then sends a StartDevicePollingCommand built
 * from the message's login, password, address and port plus project metadata. The message header
 * is completed once the command has been sent, or when that fails.
 */
using AgentModel;
using AgentModel.Contract;
using DeviceCommunication.Messages.Commands;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;

namespace ProjectTree.Application.ApplicationLayer;
internal sealed class StartDevicePollingService : BaseAgent
{
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IMessageBus _messageBus;
    private readonly IAgent<Exception> _errorHandler;

    public StartDevicePollingService(IAgent<Exception> errorHandler,
                                     IAgent<AgentModel.Contract.LogMessage> logAgent,
                                     IRepositoryAgent<Project> projectRepository,
                                     IMessageBus messageBus)
        : base(errorHandler, logAgent)
    {
        _projectRepository = projectRepository;
        _messageBus = messageBus;
        _errorHandler = errorHandler;

        RegisterHandler<ConnectionSettingsApplied>(Handle);
    }

    private async Task Handle(ConnectionSettingsApplied c)
    {
        try
        {
            await _projectRepository.Ask<Project>(LoadSingleProject.Instance)
                .AsOption()
                .Then(option => option.ThrowIfNone<InvalidOperationException>())
                .Tap(project =>
                {
                    // Head takes the first device target id and version, so only the first target is
                    // used. The modification id is looked up from the connection settings component
                    // named in the message.
                    return _messageBus.Send(new StartDevicePollingCommand(
                                                c.Login,
                                                c.Password,
                                                c.IpAddress,
                                                c.Port,
                                                project.MetaData.DeviceTargetUIds.Head,
                                                project.MetaData.DeviceTargetVersions.Head,
                                                project.GetDeviceModificationIdByConnectionSettings(c.ConnectionSettingsComponentUId)))
                                .Then(c.Header.Complete);
                });
        }
        catch
        {
            c.Header.Complete();
            throw;
        }
    }
}
