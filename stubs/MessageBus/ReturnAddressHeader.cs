/*
 * Stand-in for the maker's MessageBus library (not available): the header of a command that
 * carries the channel its result goes back on.
 */
namespace MessageBus.MessageHeaders;

public sealed class ReturnAddressHeader<T>
{
    public ReturnAddressHeader(IMessageChannel<T> resultChannel)
    {
        ResultChannel = resultChannel;
    }

    public IMessageChannel<T> ResultChannel { get; }
}
