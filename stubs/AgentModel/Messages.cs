/*
 * Stand-in for the maker's AgentModel library (not available): the header that tells the
 * confirming dispatcher a piece of work is finished, and the base of the messages that carry one.
 */
namespace AgentModel.Messages;

/// <summary>
/// A one-shot signal: the work that received this header calls <see cref="Complete"/> when it is
/// finished, and the dispatcher then lets the next work on the same keys run. Completing twice is
/// harmless.
/// </summary>
public sealed class CompletionHeader
{
    private readonly TaskCompletionSource _completed = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public void Complete() => _completed.TrySetResult();

    /// <summary>Completes when <see cref="Complete"/> is called.</summary>
    internal Task Completion => _completed.Task;
}

/// <summary>
/// A message that carries a header; the confirming dispatcher delivers messages with a
/// <see cref="CompletionHeader"/>.
/// </summary>
public abstract class Message<THeader>
{
    protected Message(THeader header)
    {
        Header = header;
    }

    public THeader Header { get; }
}
