/*
 * Restores one device while a project opens, in two steps registered in the constructor. The first
 * step resolves the device's target component from the repository, then has plugins open the
 * device file and its connection-settings file. The second step asks plugins to verify both. Each
 * step sends two commands over the message bus and waits on a trigger created with a count of 2,
 * which every reply signals. A failed open stores a reason that the failure callback reads when
 * the trigger reports an error.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using MessageBus;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Application.Properties;
using System.Collections.Immutable;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

partial class DeviceOrchestrator : Orchestrator
{
    private readonly IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> _deviceTargetRepo;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly DeviceContext _context;
    private readonly Trigger<State> _trigger;
    /// <summary>
    /// Set only by a failed open reply, just before the trigger's error signal, so that the saga
    /// failure callback has a reason to unwrap; it is never assigned on success.
    /// </summary>
    private Option<string> _failedReason;

    public DeviceOrchestrator(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> deviceTargetRepo, IMessageBus messageBus, IReturnAddress returnAddress, DeviceContext context, Trigger<State> trigger)
        : base(errorHandler, logAgent)
    {
        _deviceTargetRepo = deviceTargetRepo;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _context = context;
        _trigger = trigger;
        AddPivotingStep(nameof(OpenDeviceFromFile), OpenDeviceFromFile);
        AddRepeatableStep("VerifyDeviceComponent", VerifyComponent);
    }

    /// <summary>
    /// The count of 2 matches the two open commands, and the second command is sent only after the
    /// first Send task completes. The resolved target component goes only to the device's own file.
    /// The connection settings are opened with a TargetComponent built from an empty string and an
    /// empty list.
    /// </summary>
    private Task OpenDeviceFromFile()
    {
        // The target must exist and must contain the device's target component id. If either
        // lookup yields nothing, an InvalidOperationException is thrown inside the chain and no
        // open command is sent.
        return _deviceTargetRepo.Ask<Option<Domain.DeviceTarget.DeviceTarget>>(new LoadDeviceTargetByUniqueId(_context.Device.TargetUniqueId))
            .Then((Option<Domain.DeviceTarget.DeviceTarget> target) => target.GetOrElse(() => throw new InvalidOperationException()))
            .Then((Domain.DeviceTarget.DeviceTarget deviceTarget) =>
                Translator.ToDeviceTargetComponent(deviceTarget.FindComponentById(_context.Device.TargetComponentId).GetOrElse(() => throw new InvalidOperationException()), deviceTarget)
            ).Then((TargetComponent component) => Prelude.Some(Trigger.CreateByCount(2, ContinueSaga, () => SagaFailure(_failedReason.Unwrap())))
                .Tap(trigger => _messageBus.Send(new OpenComponentFromFileCommand(_returnAddress.CreateHeader<OpenComponentFromFileResult>(_returnAddress.CreateSingleMessageChannel((OpenComponentFromFileResult r) =>
                    r.Handle((ProjectComponent _, ImmutableArray<string> _) => trigger.Signal(),
                    _ => Task.CompletedTask.Then(() => _failedReason = string.Format(Resources.Log_OpenDeviceFromFileFailedReason, _context.Device.FileNames.ComponentName, _context.Device.InstanceName))
                        .Then(() => trigger.SignalError())))),
                    [.. _context.Device.FileNames.GetFileNames()],
                    _context.Device.Content.PluginUrn,
                    _context.Device.UniqueId,
                    component))
                    .Then(() => _messageBus.Send(new OpenComponentFromFileCommand(_returnAddress.CreateHeader<OpenComponentFromFileResult>(_returnAddress.CreateSingleMessageChannel((OpenComponentFromFileResult r) =>
                        r.Handle((ProjectComponent _, ImmutableArray<string> _) => trigger.Signal(),
                        _ => Task.CompletedTask.Then(() => _failedReason = string.Format(Resources.Log_OpenDeviceConnectionFromFileFailedReason, _context.Device.FileNames.ComponentName))
                            .Then(trigger.SignalError)))),
                        [.. _context.Device.ConnectionSettings.FileNames.GetFileNames()],
                        _context.Device.ConnectionSettings.Content.PluginUrn,
                        _context.Device.ConnectionSettings.UniqueId,
                        new TargetComponent(string.Empty, []))))));
    }

    /// <summary>
    /// Sends one verify command for the device and one for its connection settings, with the same
    /// unique ids and plugin URNs used when opening. Each reply signals the two-count trigger
    /// whatever it contains. This trigger is created with only ContinueSaga and no failure
    /// callback.
    /// </summary>
    private Task VerifyComponent()
    {
        return Prelude
            .Some(Trigger.CreateByCount(2, ContinueSaga))
            .Tap(trigger => _messageBus.Send(new VerifyComponentCommand(_returnAddress
                .CreateHeader<VerifyComponentResult>(_returnAddress
                    .CreateSingleMessageChannel((VerifyComponentResult _) => trigger.Signal())),
                _context.Device.UniqueId,
                _context.Device.Content.PluginUrn)))
            .Tap(trigger => _messageBus.Send(new VerifyComponentCommand(_returnAddress
                .CreateHeader<VerifyComponentResult>(_returnAddress
                    .CreateSingleMessageChannel((VerifyComponentResult _) => trigger.Signal())),
                _context.Device.ConnectionSettings.UniqueId,
                _context.Device.ConnectionSettings.Content.PluginUrn)))
            .Ignore();
    }

    /// <summary>
    /// Tells the open saga that the device is open.
    /// </summary>
    protected override Task OnSagaCompleted() => _trigger.Signal(State.DeviceOpened);

    /// <summary>
    /// A device whose files cannot be opened fails the open saga.
    /// </summary>
    protected override Task OnSagaFailed() => _trigger.SignalError();
}
