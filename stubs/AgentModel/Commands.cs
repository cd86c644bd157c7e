/*
 * Stand-in for the maker's AgentModel library (not available): commands sent to an agent that
 * carry the callbacks the agent answers through.
 */
using FunctionalProgramming;

namespace AgentModel;

/// <summary>
/// A command the receiving agent answers by calling <see cref="OnSuccess"/> with the result or
/// <see cref="OnFailure"/>. <see cref="Handler"/> is the chain the domain events the command causes
/// go through; null when the sender gave none.
/// </summary>
public abstract class Command<T>
{
    protected Command(Func<T, Task> onSuccess, Func<Task> onFailure)
        : this(onSuccess, onFailure, null)
    {
    }

    protected Command(Func<T, Task> onSuccess, Func<Task> onFailure, DomainEventHandler? handler)
    {
        OnSuccess = onSuccess ?? throw new ArgumentNullException(nameof(onSuccess));
        OnFailure = onFailure ?? throw new ArgumentNullException(nameof(onFailure));
        Handler = handler;
    }

    public Func<T, Task> OnSuccess { get; }

    public Func<Task> OnFailure { get; }

    public DomainEventHandler? Handler { get; }
}

/// <summary>A command the receiving agent answers by calling <see cref="OnExecuted"/> with a success or a failure.</summary>
public abstract class FunctionalCommand<T>
{
    protected FunctionalCommand(Func<Result<T>, Task> onExecuted)
    {
        OnExecuted = onExecuted ?? throw new ArgumentNullException(nameof(onExecuted));
    }

    public Func<Result<T>, Task> OnExecuted { get; }
}
