/*
 * Pairs one deserialized component with the POU type it represents; both are set once in the
 * constructor and cannot change afterwards.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.BoundaryObjects
{
    internal class DeserializedPouComponentData
    {
        public DeserializedProjectComponentData Component { get; }
        public PouType Type { get; }

        public DeserializedPouComponentData(DeserializedProjectComponentData component, PouType type)
        {
            Component = component;
            Type = type;
        }
    }
}
