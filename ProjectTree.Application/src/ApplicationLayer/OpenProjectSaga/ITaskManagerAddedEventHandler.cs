/*
 * Declares the open-project handler for TaskManagerAdded, the counterpart of the new-project
 * handler of the same name but given deserialized task data.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;
using UniformResourceName;
using UniformResourceName.Strict;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga
{
    interface ITaskManagerAddedEventHandler
    {
        /// <summary>
        /// Compared with the communications handler, Handle takes no communication component id and
        /// receives an FList of deserialized tasks in place of the communication components.
        /// </summary>
        Func<TaskManagerAdded, Task> Handle(
            FList<DeserializedProjectComponentData> deserializedTasks,
            string deviceTargetUId,
            SingleFileName projectFileName, 
            Guid deviceUId,
            IAgent orchestrator);
    }
}
