/*
 * Declares an adapter that turns the context of a component creation into a handler for
 * CreateComponentResult messages.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using FunctionalProgramming;
using FunctionalProgramming.Results;
using MessageBus;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Messages;
using ProjectTree.Messages.Events;
using UniformResourceName;
using UniformResourceName.Strict;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga
{
    public interface ICreateNewComponentResultAdapter
    {
        /// <summary>
        /// Handle returns a function that is later given each CreateComponentResult; the target id,
        /// instance name, parent and device Guids, plugin Urn and completion header passed here are
        /// the context that function works with.
        /// </summary>
        Func<CreateComponentResult, Task> Handle(
            string targetComponentId,
            string instanceName,
            Guid parentComponentUId,
            Guid deviceComponentUId,
            Urn pluginUrn,
            CompletionHeader header);
    }
}
