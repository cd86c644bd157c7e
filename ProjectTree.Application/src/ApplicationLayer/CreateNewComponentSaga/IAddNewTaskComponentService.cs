/*
 * Declares the value that carries the inputs for adding a POU component: the new component's id,
 * the device component id, the id of the target component on the device, the instance name, the
 * file names and the trigger. All properties are set once in the constructor. Only the new
 * component id can be read outside the assembly. This part of the service interface declares no
 * members; IAddNewTaskComponentService.AddCyclicTask.cs holds AddCyclicTask.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using PluginsBridge.Messages;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.Messages;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

/// <summary>
/// Because this is a struct, default(AddPouComponentContext) bypasses the constructor, leaving
/// empty Guids, null strings and a default FileNames.
/// </summary>
public struct AddPouComponentContext
{
    public Guid NewComponentUId { get; }
    internal Guid DeviceComponentUId { get; }
    internal string TargetComponentId { get; }
    internal string NewComponentInstanceName { get; }
    /// <summary>
    /// A default ImmutableArray throws when it is enumerated, so callers should pass an initialized
    /// array, even an empty one.
    /// </summary>
    internal ImmutableArray<string> FileNames { get; }
    internal Trigger Trigger { get; }

    public AddPouComponentContext
    (
        Guid newComponentUId,
        Guid deviceComponentUId,
        string targetComponentId,
        string newComponentInstanceName,
        ImmutableArray<string> fileNames,
        Trigger trigger
    )
    {
        NewComponentUId = newComponentUId;
        DeviceComponentUId = deviceComponentUId;
        TargetComponentId = targetComponentId;
        NewComponentInstanceName = newComponentInstanceName;
        FileNames = fileNames;
        Trigger = trigger;
    }
}

public partial interface IAddNewTaskComponentService
{
}
