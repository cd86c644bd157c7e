/*
 * Stand-in for the maker's AgentModel library (not available): agents that answer queries. A query
 * is a plain object; Ask puts it in the agent's mailbox, in turn with the commands sent to it, so an
 * answer reflects every command sent before the question.
 */
using AgentModel.Contract;
using FunctionalProgramming;

namespace AgentModel;

public interface IReplyAgent : IAgent
{
    /// <summary>
    /// Answers <paramref name="query"/> with the handler registered for its type. A handler that
    /// answers T serves Ask&lt;T&gt; and Ask&lt;Option&lt;T&gt;&gt; (null is None); one that answers
    /// Option&lt;T&gt; serves both too (None is default(T)).
    /// </summary>
    Task<TResult> Ask<TResult>(object query);
}

/// <summary>The agent that holds the aggregates of one type.</summary>
public interface IRepositoryAgent<TAggregate> : IReplyAgent
{
    /// <summary>Ask&lt;TAggregate&gt;(query).</summary>
    Task<TAggregate> Ask(object query);
}

/// <summary>
/// A repository agent: commands arrive through Send and the handlers registered with RegisterHandler;
/// queries through Ask and the handlers registered with RegisterQueryHandler.
/// </summary>
public abstract class BaseRepositoryAgent<TAggregate> : BaseAgent, IRepositoryAgent<TAggregate>
{
    private readonly HandlerTable<QueryHandler> _queryHandlers = new();

    protected BaseRepositoryAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent)
        : base(errorHandler, logAgent)
    {
    }

    protected void RegisterQueryHandler<TQuery, TResult>(Func<TQuery, Task<TResult>> handler) =>
        _queryHandlers.Register(typeof(TQuery), new ValueQueryHandler<TQuery, TResult>(handler));

    protected void RegisterQueryHandler<TQuery, TResult>(Func<TQuery, Task<Option<TResult>>> handler) =>
        _queryHandlers.Register(typeof(TQuery), new OptionQueryHandler<TQuery, TResult>(handler));

    public Task<TAggregate> Ask(object query) => Ask<TAggregate>(query);

    public Task<TResult> Ask<TResult>(object query)
    {
        if (query is null)
            return Task.FromException<TResult>(new ArgumentNullException(nameof(query)));

        var answer = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(async () =>
        {
            try
            {
                var handler = _queryHandlers.Find(query.GetType())
                              ?? throw new InvalidOperationException($"{GetType().Name} has no query handler for {query.GetType().FullName}.");
                answer.TrySetResult(await handler.Answer<TResult>(query).ConfigureAwait(false));
            }
            catch (Exception exception)
            {
                // The asker gets the failure; it is not the repository's error.
                answer.TrySetException(exception);
            }
        });
        return answer.Task;
    }

    private abstract class QueryHandler
    {
        public abstract Task<TAsked> Answer<TAsked>(object query);

        protected static InvalidCastException CannotAnswer(Type answered, Type asked) =>
            new($"A query answered with {answered.Name} was asked as {asked.Name}.");
    }

    private sealed class ValueQueryHandler<TQuery, TResult>(Func<TQuery, Task<TResult>> handler) : QueryHandler
    {
        public override async Task<TAsked> Answer<TAsked>(object query)
        {
            var result = await handler((TQuery)query).ConfigureAwait(false);
            if (typeof(TAsked) == typeof(Option<TResult>))
            {
                Option<TResult> option = result;
                return (TAsked)(object)option;
            }

            return result switch
            {
                TAsked asked => asked,
                null when default(TAsked) is null => default!,
                _ => throw CannotAnswer(typeof(TResult), typeof(TAsked))
            };
        }
    }

    private sealed class OptionQueryHandler<TQuery, TResult>(Func<TQuery, Task<Option<TResult>>> handler) : QueryHandler
    {
        public override async Task<TAsked> Answer<TAsked>(object query)
        {
            var result = await handler((TQuery)query).ConfigureAwait(false);
            if (result is TAsked asked)
                return asked;
            if (typeof(TAsked).IsAssignableFrom(typeof(TResult)) || typeof(TAsked) == typeof(TResult))
                return result.Match(value => (TAsked)(object)value!, () => default!);
            throw CannotAnswer(typeof(Option<TResult>), typeof(TAsked));
        }
    }
}
