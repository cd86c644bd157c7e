/*
 * Turns a bus Command into the agent message of the matching type, using a type-pattern switch on
 * the command's runtime type. Each case builds a new CompletionHeader and passes the command's
 * properties to the message constructor by position. The header's place in the argument list
 * differs between message types. Any command type without a case ends in NotSupportedException.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.CommandResults;
using System;
using System.Net.Http;
using ProjectTree.Application.Messages.OpenProjectSaga;
using ProjectTree.Application.Messages.OnlineMode;

namespace ProjectTree.Infrastructure.Adapters
{
    using AgentModel.Messages;
    using System.Threading.Channels;

    /// <summary>
    /// Translator of Messages
    /// (1) From the defined <see cref="MessageBus.Command"/> to a <see cref="AgentModel.Messages.Message{T}"/>
    /// </summary>
    internal class Translator
    {
        /// <exception cref="NotSupportedException"></exception>
         
        internal static AgentModel.Messages.Message<CompletionHeader> From(
            Command command)
        {
            // The first case whose type matches is used. A case for a derived command placed after
            // a case for its base type would never be reached.
            switch (command)
            {
                case OpenProjectFromFileCommand opffc: return new OpenProjectFromFile(
                    new CompletionHeader(),
                    opffc.FileName);
                // Unlike the project messages, this constructor takes the header last. The
                // component identifiers are passed by position, so their order must follow the
                // constructor's parameters.
                case AddNewComponentCommand ancc: return new AddNewComponent(
                    ancc.NewComponentUId,
                    ancc.DeviceComponentUId,
                    ancc.TargetComponentId,
                    ancc.InstanceName,
                    ancc.ParentComponentUId,
                    new CompletionHeader());
                case CreateNewProjectCommand asm: return new CreateNewProject(
                    new CompletionHeader(),
                    asm.DeviceTargetUniqueId,
                    asm.ProjectFileName,
                    asm.ModificationName);
                // The three remove cases share one shape: component id, then header, plugin urn
                // and device component id.
                case RemoveTaskComponentCommand rtc: return new RemoveTaskComponent(
                    rtc.ComponentUId,
                    new CompletionHeader(),
                    rtc.PluginUrn,
                    rtc.DeviceComponentUId);
                case RemovePouComponentCommand rpc: return new RemovePouComponent(
                    rpc.ComponentUId,
                    new CompletionHeader(),
                    rpc.PluginUrn,
                    rpc.DeviceComponentUId);
                case RemoveCommunicationComponentCommand rcc: return new RemoveCommunicationComponent(
                    rcc.ComponentUId,
                    new CompletionHeader(),
                    rcc.PluginUrn,
                    rcc.DeviceComponentUId);
                // This is the only case that takes something from the command's Header: its
                // ResultChannel goes into the message.
                case SaveProjectCommand spc: return new SaveProject(
                    new CompletionHeader(),
                    spc.Header.ResultChannel);
                // These type patterns bind no variable because the message is built from a header
                // alone.
                case LoadTargetsCommand: return new LoadTargets(new CompletionHeader());
                case BuildProjectCommand: return new BuildProject(new CompletionHeader());
                case WriteProjectToDeviceCommand: return new WriteToDevice(new CompletionHeader());
                case AddProgramLinksToTaskCommand ltptc: return new LinkProgramsToTask(
                    new CompletionHeader(),
                    ltptc.TaskComponentUId,
                    ltptc.ProgramExecutionOrder,
                    ltptc.ProgramNames);
                case RenameComponentCommand rc: return new RenameComponent(
                    new CompletionHeader(),
                    rc.ComponentUId,
                    rc.NewName,
                    rc.PluginUrn);
                // This case passes a single ProgramName, where the linking case above passes a
                // ProgramNames collection.
                case RemoveProgramLinkFromTaskCommand rpltfc: return new UnlinkProgramFromTask(
                    new CompletionHeader(),
                    rpltfc.TaskComponentUId,
                    rpltfc.ProgramExecutionOrder,
                    rpltfc.ProgramName);
                case EnableOnlineModeCommand: return new EnableOnlineMode(new CompletionHeader());
                case AddCommunicationInterfaceCommand ac: return new AddCommunicationInterface(
                    new CompletionHeader(),
                    ac.ProjectComponentUId, 
                    ac.TargetComponentId, 
                    ac.InstanceName,
                    ac.DeviceComponentUId, 
                    ac.CommunicationComponentUId);
                // A null command also lands here, because type patterns never match null.
                default: throw new NotSupportedException();
            }

        }

    }

}
