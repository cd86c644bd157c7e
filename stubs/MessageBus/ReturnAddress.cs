/*
 * Stand-in for the maker's MessageBus library (not available): the host's return address. A
 * channel it makes hands what is sent on it to the callback its creator gave, asynchronously and in
 * the order sent; a single-message channel takes one message and refuses any further one. What a
 * callback throws goes to the error sink the host gave.
 */
using AgentModel;
using MessageBus.MessageHeaders;

namespace MessageBus;

public sealed class ReturnAddress : IReturnAddress
{
    private readonly Func<Exception, Task> _unhandledError;

    /// <param name="unhandledError">Receives what a channel's callback throws (e.g. the host's error agent's Send).</param>
    public ReturnAddress(Func<Exception, Task> unhandledError)
    {
        _unhandledError = unhandledError ?? throw new ArgumentNullException(nameof(unhandledError));
    }

    public IMessageChannel<T> CreateSingleMessageChannel<T>(Func<T, Task> handler) => new Channel<T>(handler, true, _unhandledError);

    public IMessageChannel<T> CreateChannel<T>(Func<T, Task> handler) => new Channel<T>(handler, false, _unhandledError);

    public ReturnAddressHeader<T> CreateHeader<T>(IMessageChannel<T> channel) =>
        new(channel ?? throw new ArgumentNullException(nameof(channel)));

    private sealed class Channel<T> : IMessageChannel<T>
    {
        private readonly Func<T, Task> _handler;
        private readonly bool _singleMessage;
        private readonly Mailbox _mailbox;
        private int _sent;

        public Channel(Func<T, Task> handler, bool singleMessage, Func<Exception, Task> unhandledError)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
            _singleMessage = singleMessage;
            _mailbox = new Mailbox(unhandledError);
        }

        public Task Send(T message)
        {
            if (Interlocked.Increment(ref _sent) > 1 && _singleMessage)
                return Task.FromException(new InvalidOperationException(
                    $"A single-message channel for {typeof(T).Name} has already taken its message."));
            _mailbox.Post(() => _handler(message));
            return Task.CompletedTask;
        }
    }
}
