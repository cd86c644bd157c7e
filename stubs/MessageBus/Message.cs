/*
 * Stand-in for the maker's MessageBus library (not available): the base types of every message that
 * travels between the IDE's modules. A command is handled by the one module that owns it; an event
 * goes to every module that can handle it.
 */
namespace MessageBus;

public abstract class Message
{
}

public abstract class Command : Message
{
}

public abstract class Event : Message
{
}

public interface IMessageBus
{
    Task Send(Message message);
}

/// <summary>
/// A reply channel: what is sent on it reaches the callback that its creator gave.
/// </summary>
public interface IMessageChannel<in T>
{
    Task Send(T message);
}

/// <summary>
/// Makes reply channels and the headers that carry them inside a command.
/// </summary>
public interface IReturnAddress
{
    IMessageChannel<T> CreateSingleMessageChannel<T>(Func<T, Task> handler);

    IMessageChannel<T> CreateChannel<T>(Func<T, Task> handler);

    MessageHeaders.ReturnAddressHeader<T> CreateHeader<T>(IMessageChannel<T> channel);
}
