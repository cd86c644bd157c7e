/*
 * Declares the open-project handler for the CommunicationsAdded domain event, set up with the
 * deserialized communication components and the ids of the project file, communication component,
 * device target and device.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using UniformResourceName;
using UniformResourceName.Strict;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga
{
    interface ICommunicationsAddedEventHandler
    {
        /// <summary>
        /// Handle returns the function to run on each CommunicationsAdded event; deviceTargetUId is
        /// passed as a string while communicationComponentUId and deviceUId are Guids, and an
        /// orchestrator agent is supplied as the last argument.
        /// </summary>
        Func<CommunicationsAdded, Task> Handle(
            FList<DeserializedProjectComponentData> communicationComponents,
            SingleFileName projectFileName,
            Guid communicationComponentUId,
            string deviceTargetUId,
            Guid deviceUId,
            IAgent orchestrator);
    }
}
