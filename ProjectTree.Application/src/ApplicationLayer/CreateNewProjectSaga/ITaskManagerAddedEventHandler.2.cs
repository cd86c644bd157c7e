/*
 * Declares the new-project handler for the TaskManagerAdded domain event.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;
using UniformResourceName;
using UniformResourceName.Strict;

namespace ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga
{
    interface ITaskManagerAddedEventHandler
    {
        /// <summary>
        /// Handle takes no arguments and returns the function to run on each TaskManagerAdded
        /// event, unlike the open-project handler of the same name, which needs deserialized task
        /// data.
        /// </summary>
        Func<TaskManagerAdded, Task> Handle();
    }
}
