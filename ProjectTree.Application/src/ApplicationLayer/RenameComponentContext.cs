/*
 * Holds the inputs of one rename: the component id, the new name, the plugin URN to address, the
 * channel that receives the RenameComponentResult and the completion header.
 */
using System;
using FunctionalProgramming;
using UniformResourceName;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using global::JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.ApplicationLayer;

/// <summary>
/// All properties are get-only and are set only by the constructor, so the values cannot change
/// after construction. As a struct it is copied by value, and a default instance leaves its
/// reference members null.
/// </summary>
internal struct RenameComponentContext
{
    internal RenameComponentContext(Guid componentUId, string newName, Urn pluginUrn,
        IMessageChannel<RenameComponentResult> returnChannel, CompletionHeader completionHeader)
    {
        ComponentUId = componentUId;
        NewName = newName;
        PluginUrn = pluginUrn;
        ReturnChannel = returnChannel;
        CompletionHeader = completionHeader;
    }

    internal Guid ComponentUId { get; }
    internal string NewName { get; }
    internal Urn PluginUrn { get; }
    internal IMessageChannel<RenameComponentResult> ReturnChannel { get; }
    internal CompletionHeader CompletionHeader { get; }
}
