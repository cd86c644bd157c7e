/*
 * Ninject constraint attribute: an injection point accepts only bindings whose metadata, keyed by
 * this attribute's full type name, holds a matching InjectingAgentType.
 */
using Ninject;
using Ninject.Parameters;
using Ninject.Planning.Bindings;

namespace ProjectTree.Application;

public class InjectAgentAttribute : ConstraintAttribute
{
    private InjectingAgentType agentType;

    public InjectAgentAttribute(InjectingAgentType agentType)
    {
        this.agentType = agentType;
    }

    public override bool Matches(IBindingMetadata metadata)
    {
        return metadata.Has(GetType().FullName) && metadata.Get<InjectingAgentType>(GetType().FullName) == agentType;
    }
}
