/*
 * Maps incoming bus commands onto application messages through two pattern-matching switches. One
 * builds completion-tracked messages for project-wide operations, and the other builds configure
 * requests for removing program units, tasks or configurator devices. An unmatched command type
 * throws NotSupportedException, so callers must send each command to the switch that knows it.
 */
using System;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.OnlineMode;
using ProjectTree.Messages.Commands;

namespace ProjectTree.Infrastructure.Adapters;

/// <summary>
/// Holds no fields, so both translations depend only on the command passed in.
/// </summary>
internal static class Translator
{
    /// <summary>
    /// Each result gets a new CompletionHeader instead of the command's own header, whereas
    /// ToConfigureCommand passes c.Header through. Only AddCommunicationInterfaceCommand supplies
    /// payload; the other four arms match on type alone and read no fields. A removal command
    /// passed here reaches the default arm and throws.
    /// </summary>
    internal static Message<CompletionHeader> From(Command command) =>
        command switch {
            Messages.Commands.LoadTargetsCommand => new LoadTargets(new CompletionHeader()),
            Messages.Commands.BuildProjectCommand => new BuildProject(new CompletionHeader()),
            Messages.Commands.WriteProjectToDeviceCommand => new WriteToDevice(new CompletionHeader()),
            Messages.Commands.EnableOnlineModeCommand => new EnableOnlineMode(new CompletionHeader()),
            Messages.Commands.AddCommunicationInterfaceCommand c => new AddCommunicationInterface(new CompletionHeader(),
                c.ProjectComponentUId, c.TargetComponentId, c.InstanceName, c.DeviceComponentUId, c.CommunicationComponentUId),
            _ => throw new NotSupportedException()
        };

    /// <summary>Translate a MessageBus command into the command the ConfigurationEditor requires</summary>
    /// <param name="command">the MessageBus command</param>
    /// <returns>the converted command</returns>
    internal static object ToConfigureCommand(Command command) =>
        command switch
        {
            Messages.Commands.RemovePouComponentCommand c =>
                new ConfigureForRemovePou(c.ComponentUId, c.DeviceComponentUId, c.PluginUrn, c.Header),
            Messages.Commands.RemoveTaskComponentCommand c =>
                new ConfigureForRemoveTask(c.ComponentUId, c.DeviceComponentUId, c.PluginUrn, c.Header),
            Messages.Commands.RemoveConfiguratorDeviceCommand c =>
                new ConfigureForConfiguratorDevice(c.ComponentUId, c.PluginUrn, c.Header),
            _ => throw new NotSupportedException()
        };
}
