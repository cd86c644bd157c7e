/*
 * Holds the device targets the module has loaded, keyed by their unique id. CreateTarget stores a
 * target (a target with the id of one already held replaces it) and then hands the target's
 * recorded events, followed by DeviceTargetRepositoryInitialized with the snapshots of every target
 * held, through the command's handler. The target serializer sends its handler with the last target
 * of a request only, so the event is raised once, when all the targets are in. The queries answer a
 * target by its unique id and a component by its id within a target, as Option (None when there
 * is no such target or component) or as the value (null then).
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;

namespace ProjectTree.DAL;

internal sealed class DeviceTargetRepository : BaseRepositoryAgent<DeviceTarget>
{
    /// <summary>
    /// In the order the targets were first created; a replaced target keeps its place.
    /// </summary>
    private FList<DeviceTarget> _targets = FList<DeviceTarget>.Empty;

    public DeviceTargetRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
        : base(errorHandler, logAgent)
    {
        RegisterHandler<CreateTarget>(Handle);
        RegisterQueryHandler<LoadDeviceTargetByUniqueId, DeviceTarget>(query => Task.FromResult(FindBy(query.UniqueId)));
        RegisterQueryHandler<LoadComponentById, Component>(query =>
            Task.FromResult(FindBy(query.TargetUniqueId).Bind(target => target.FindComponentById(query.ComponentId))));
    }

    private Task Handle(CreateTarget command) =>
        Prelude.Some(command.Aggregate)
            .Tap(Store)
            .Map(target => command.Handler.AsOption()
                .Match(
                    handler => handler.Handle([
                        .. target.TakeRecordedEvents(),
                        new DeviceTargetRepositoryInitialized(_targets.Select(held => held.CreateSnapshot()).ToImmutableList())]),
                    () => Task.CompletedTask))
            .Unwrap();

    private void Store(DeviceTarget target) =>
        _targets = FindBy(target.UniqueId)
            .Match(
                _ => _targets.Select(held => string.Equals(held.UniqueId, target.UniqueId, StringComparison.Ordinal) ? target : held),
                () => _targets.Add(target));

    private Option<DeviceTarget> FindBy(string uniqueId) =>
        _targets.SingleOrDefault(target => string.Equals(target.UniqueId, uniqueId, StringComparison.Ordinal)).AsOption();
}
