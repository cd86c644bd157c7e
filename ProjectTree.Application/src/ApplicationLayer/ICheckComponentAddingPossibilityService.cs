/*
 * Declares checks of whether a component may be added under a parent, or programs linked to a
 * task; each check reports its answer on the given result channel rather than returning it.
 */
using AgentModel;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using MessageBus.ExternalMessages;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.ApplicationLayer;

public interface ICheckComponentAddingPossibilityService
{
    Task Check(Guid parentComponentUId, string targetComponentId, IMessageChannel<Message> resultChannel);
    /// <summary>
    /// count is the number of programs to be linked to the task.
    /// </summary>
    Task CheckProgramLinking(Guid taskComponentUId, int count, IMessageChannel<Message> resultChannel);
}
