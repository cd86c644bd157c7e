// ProjectTree message contract: the command that asks the module to add a new component under a parent component.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public sealed class AddNewComponentCommand : Command
{
    /// <summary>
    /// Each argument is stored unchanged and none is checked, so an empty Guid or a null string
    /// reaches the handler as given.
    /// </summary>
    public AddNewComponentCommand(ReturnAddressHeader<AddNewComponentResult> header, Guid newComponentUId, Guid deviceComponentUId, string targetComponentId, string instanceName, Guid parentComponentUId)
    {
        Header = header;
        NewComponentUId = newComponentUId;
        DeviceComponentUId = deviceComponentUId;
        TargetComponentId = targetComponentId;
        InstanceName = instanceName;
        ParentComponentUId = parentComponentUId;
    }

    /// <summary>
    /// The address the handler answers at; its type parameter ties this command to an
    /// AddNewComponentResult.
    /// </summary>
    public ReturnAddressHeader<AddNewComponentResult> Header { get; }
    /// <summary>
    /// Chosen by the sender rather than by the module, so the sender knows the new component's Guid
    /// before any reply arrives.
    /// </summary>
    public Guid NewComponentUId { get; }
    public Guid DeviceComponentUId { get; }
    public string TargetComponentId { get; }
    public string InstanceName { get; }
    public Guid ParentComponentUId { get; }
}
