/*
 * Stand-in for the maker's AgentModel library (not available): the saga. An orchestrator is an
 * agent whose steps run in the order they were added, from Start(). A step's function only starts
 * its work; the saga moves on when ContinueSaga() is called, from any thread and usually from a
 * reply callback. The ending signals stop it:
 *   SagaFailure / RejectSaga / CompensateSaga — the compensations of the steps already done (the
 *     compensable steps and pivots given a rollback) run newest first, each again started by its
 *     function and finished by CompensateSaga() (or ContinueSaga()); then OnSagaFailed,
 *     OnSagaRejected or OnSagaCompensated runs;
 *   CriticalCompensationFailure, or any failure while compensating — OnCompensationFailed(step);
 *   CompleteSagaFailure — ends the saga as failed without compensating or calling a hook (what an
 *     OnSagaFailed override calls when its own work is through).
 * Every signal is a message in the saga's mailbox, handled in turn with the other messages, so a
 * callback may signal from inside a step without re-entering it. A ContinueSaga or CompensateSaga
 * counts for the step that was running when it was called: a late or second one for a step that
 * is over is ignored, so no step runs twice. Signals after the end are ignored. A step or handler
 * that throws reports to the error agent and fails the saga.
 */
using AgentModel.Contract;

namespace AgentModel.Implementations.Saga;

public interface IOrchestrator : IAgent
{
    /// <summary>Queues the start behind the messages already sent; the task completes once it is queued.</summary>
    Task Start();
}

public abstract class Orchestrator : BaseAgent, IOrchestrator
{
    private enum Phase
    {
        Configuring,
        Running,
        Compensating,
        Ended
    }

    private enum Outcome
    {
        Completed,
        Failed,
        Rejected,
        Compensated
    }

    private sealed record Step(string Name, Func<Task> Work, Func<Task>? Compensation);

    // Touched only in the mailbox, except _turn, which the signals read when they are called.
    private readonly List<Step> _steps = new();
    private readonly Stack<Step> _done = new();
    private Phase _phase = Phase.Configuring;
    private int _next;
    private Step? _current;
    private Outcome _outcome;
    private int _turn;
    private bool _faultedBeforeStart;

    protected Orchestrator(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
        : base(errorHandler, logAgent)
    {
    }

    public Task Start()
    {
        Post(StartSaga);
        return Task.CompletedTask;
    }

    /// <summary>The go/no-go step; <paramref name="dependency"/>, when given, is its rollback.</summary>
    protected void AddPivotingStep(string name, Func<Task> step, Func<Task>? dependency = null) =>
        AddStep(name, step, dependency);

    protected void AddCompensableStep(string name, Func<Task> step, Func<Task> compensation) =>
        AddStep(name, step, compensation ?? throw new ArgumentNullException(nameof(compensation)));

    protected void AddRepeatableStep(string name, Func<Task> step) => AddStep(name, step, null);

    protected void AddReadOnlyStep(string name, Func<Task> step) => AddStep(name, step, null);

    protected void AddNonCompensableStep(string name, Func<Task> step) => AddStep(name, step, null);

    protected Task ContinueSaga() => Signal(OnContinue);

    protected Task SagaFailure() => Signal(_ => End(Outcome.Failed, null));

    protected Task SagaFailure(string reason) => Signal(_ => End(Outcome.Failed, reason));

    protected Task RejectSaga(string reason) => Signal(_ => End(Outcome.Rejected, reason));

    protected Task CompensateSaga() => Signal(OnCompensate);

    protected Task CriticalCompensationFailure() =>
        Signal(_ => _phase == Phase.Ended ? Ignored(nameof(CriticalCompensationFailure)) : FailCompensation());

    protected Task CompleteSagaFailure() =>
        Signal(_ => _phase == Phase.Ended ? Core.Log($"Saga {Core.Name} failed") : Finish(Outcome.Failed, runHook: false));

    protected virtual Task OnSagaCompleted() => Core.Log($"Saga {Core.Name} completed");

    protected virtual Task OnSagaFailed() => Core.Log($"Saga {Core.Name} failed");

    /// <summary>Unless overridden, a rejected saga ends as a failed one.</summary>
    protected virtual Task OnSagaRejected() => OnSagaFailed();

    /// <summary>Unless overridden, a compensated saga ends as a failed one.</summary>
    protected virtual Task OnSagaCompensated() => OnSagaFailed();

    /// <summary>Unless overridden, a saga whose compensation failed ends as a failed one.</summary>
    protected virtual Task OnCompensationFailed(string stepName) => OnSagaFailed();

    private protected override async Task OnFault(Exception exception)
    {
        await base.OnFault(exception).ConfigureAwait(false);
        switch (_phase)
        {
            case Phase.Configuring:
                _faultedBeforeStart = true;
                break;
            case Phase.Running:
                await End(Outcome.Failed, exception.Message).ConfigureAwait(false);
                break;
            case Phase.Compensating:
                await FailCompensation().ConfigureAwait(false);
                break;
        }
    }

    private void AddStep(string name, Func<Task> work, Func<Task>? compensation) =>
        _steps.Add(new Step(name, work ?? throw new ArgumentNullException(nameof(work)), compensation));

    private Task Signal(Func<int, Task> handle)
    {
        var turn = Volatile.Read(ref _turn);
        Post(() => handle(turn));
        return Task.CompletedTask;
    }

    private async Task StartSaga()
    {
        if (_phase != Phase.Configuring)
        {
            await Ignored(nameof(Start)).ConfigureAwait(false);
            return;
        }

        _phase = Phase.Running;
        if (_faultedBeforeStart)
            await End(Outcome.Failed, "a message sent before the start failed").ConfigureAwait(false);
        else
            await RunNextStep().ConfigureAwait(false);
    }

    private Task OnContinue(int turn)
    {
        if (turn != _turn)
            return Ignored($"{nameof(ContinueSaga)} for a step that is over");

        switch (_phase)
        {
            case Phase.Running:
                if (_current!.Compensation is not null)
                    _done.Push(_current);
                return RunNextStep();
            case Phase.Compensating:
                return RunNextCompensation();
            default:
                return Ignored(nameof(ContinueSaga));
        }
    }

    private Task OnCompensate(int turn) =>
        _phase switch
        {
            Phase.Compensating when turn == _turn => RunNextCompensation(),
            Phase.Compensating => Ignored($"{nameof(CompensateSaga)} for a compensation that is over"),
            _ => End(Outcome.Compensated, null)
        };

    private async Task End(Outcome outcome, string? reason)
    {
        if (reason is not null)
            await Core.Log($"Saga {Core.Name}: {reason}").ConfigureAwait(false);

        switch (_phase)
        {
            case Phase.Configuring:
            case Phase.Running:
                _outcome = outcome;
                _phase = Phase.Compensating;
                await RunNextCompensation().ConfigureAwait(false);
                break;
            case Phase.Compensating:
                // A failure reported while compensating is a failed compensation.
                await FailCompensation().ConfigureAwait(false);
                break;
            default:
                await Ignored(outcome.ToString()).ConfigureAwait(false);
                break;
        }
    }

    private Task RunNextStep()
    {
        if (_next == _steps.Count)
            return Finish(Outcome.Completed, runHook: true);
        return RunTurn(_steps[_next++], compensating: false);
    }

    private Task RunNextCompensation() =>
        _done.TryPop(out var step) ? RunTurn(step, compensating: true) : Finish(_outcome, runHook: true);

    private Task RunTurn(Step step, bool compensating)
    {
        _current = step;
        Interlocked.Increment(ref _turn);
        return compensating ? step.Compensation!() : step.Work();
    }

    private async Task FailCompensation()
    {
        var stepName = _current?.Name ?? string.Empty;
        _phase = Phase.Ended;
        _current = null;
        await Core.Log($"Saga {Core.Name}: the compensation of {stepName} failed").ConfigureAwait(false);
        await OnCompensationFailed(stepName).ConfigureAwait(false);
    }

    private Task Finish(Outcome outcome, bool runHook)
    {
        _phase = Phase.Ended;
        _current = null;
        if (!runHook)
            return Core.Log($"Saga {Core.Name} failed");

        return outcome switch
        {
            Outcome.Completed => OnSagaCompleted(),
            Outcome.Rejected => OnSagaRejected(),
            Outcome.Compensated => OnSagaCompensated(),
            _ => OnSagaFailed()
        };
    }

    private Task Ignored(string signal) => Core.Log($"Saga {Core.Name} ({_phase}) ignored {signal}");
}
