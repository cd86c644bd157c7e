/*
 * Registers itself as the handler for BuildProject messages. It keeps the bus, the repository, the
 * cancellation agent and the return address it needs to send build commands and receive their
 * results.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using ProjectBuilding.Messages;
using ProjectBuilding.Messages.Commands;
using ProjectTree.Application.Domain;
using ProjectBuilding.Messages.CommandResults;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using ProjectTree.Application.Domain.Project;
using AgentModel.Implementations;
using MessageBus.MessageHeaders;

namespace ProjectTree.Application.ApplicationLayer;

internal partial class BuildProjectService : BaseAgent
{
  private readonly IMessageBus _messageBus;
  /// <summary>
  /// The repository is injected as a repository agent but stored as IReplyAgent, so only
  /// reply-style members are reachable through this field.
  /// </summary>
  private readonly IReplyAgent _projectRepo;
  private readonly ICancellationAgent _cancellationAgent;
  private readonly IReturnAddress _returnAddress;
  private readonly IAgent<Exception> _errorHandler;
  
  public BuildProjectService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IMessageBus messageBus, IRepositoryAgent<Domain.Project.Project> projectRepo, ICancellationAgent cancellationAgent, IReturnAddress returnAddress) : base(errorHandler, logAgent)
  {
    _messageBus = messageBus;
    _projectRepo = projectRepo;
    _cancellationAgent = cancellationAgent;
    _returnAddress = returnAddress;
    _errorHandler = errorHandler;

    // The fully qualified name selects the application-layer BuildProject message over any
    // same-named type from the imported ProjectBuilding namespaces.
    RegisterHandler<ProjectTree.Application.Messages.BuildProject>(Handle);
  }
}
