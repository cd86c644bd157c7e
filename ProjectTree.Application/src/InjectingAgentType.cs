/*
 * Lists the agent kinds that the InjectAgent attribute can ask the container for.
 */
namespace ProjectTree.Application;

public enum InjectingAgentType
{
    WriteProjectToDeviceService,
    TargetSerializer,
    Serializer,
    BuildProjectService,
    LoadTargetsService,
    EnableOnlineModeService,
    StartDevicePollingService,
    AddConfiguratorDeviceComponent,
}
