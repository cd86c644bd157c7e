/*
 * Message wrapping another MessageBus Event with a CompletionHeader, so the inner event travels
 * unchanged.
 */
using AgentModel.Messages;
using MessageBus;

namespace ProjectTree.Application.Messages;

public sealed class ForwardEvent : Message<CompletionHeader>
{
    public Event InnerEvent { get; }

    public ForwardEvent(CompletionHeader header, Event innerEvent) : base(header)
    {
        InnerEvent = innerEvent;
    }
}
