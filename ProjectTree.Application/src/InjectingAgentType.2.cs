/*
 * Lists the agents that can be chosen for injection; AddNewTaskComponentService, for example,
 * marks its serializer parameter with InjectAgent(InjectingAgentType.Serializer) to receive that
 * agent.
 */
namespace ProjectTree.Application
{
    public enum InjectingAgentType
    {
        WriteProjectToDeviceService,
        RenameComponentService,
        TargetSerializer,
        Serializer,
        BuildProjectService,
        LoadTargetsService,
        CreateNewProjectService,
        SaveProjectService,
        RemoveComponentService,
        RemoveCommunicationComponentService,
        OpenProjectService,
        LinkProgramsToTaskService,
        UnlinkProgramFromTaskService,
        EnableOnlineModeService,
        AddNewProjectComponentService,
        StartDevicePollingService
    }
}
