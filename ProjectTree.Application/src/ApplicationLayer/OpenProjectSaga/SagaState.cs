/*
 * Immutable saga state that holds the originating trigger and collects two kinds of domain events.
 * Each add method returns a changed copy and leaves the receiver as it was, so callers must keep
 * the returned value.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga
{
    internal readonly record struct SagaState(Trigger Trigger)
    {
        internal FList<ProgramAdded> ProgramAddedEvents { get; init; } = FList.Empty;

        internal FList<MultipleUartUsageDetected> MultipleUartUsageDetectedEvents { get; init; } = 
            FList.Empty;

        internal SagaState AddProgramAddedEvent(ProgramAdded ev)
        {
            // The with expression copies the struct and keeps Trigger and the other event list as
            // they were.
            var result = this with { ProgramAddedEvents = ProgramAddedEvents.AddFirst(ev) };
            return result;
        }

        internal SagaState AddMultipleUartUsageDetected(MultipleUartUsageDetected ev)
        {
            var result = this with { MultipleUartUsageDetectedEvents = MultipleUartUsageDetectedEvents.AddFirst(ev) };
            return result;
        }
    }
}
