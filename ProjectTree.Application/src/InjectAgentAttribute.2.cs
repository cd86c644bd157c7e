/*
 * Ninject constraint that lets an injection point accept only bindings whose metadata holds a
 * matching InjectingAgentType.
 */
using Ninject;
using Ninject.Planning.Bindings;

namespace ProjectTree.Application;

public class InjectAgentAttribute : ConstraintAttribute
{
    private readonly InjectingAgentType _agentType;
    
    public InjectAgentAttribute(InjectingAgentType agentType )
    {
        _agentType = agentType;
    }
    
    /// <summary>
    /// The metadata key is this attribute's own full type name; a binding without that key fails on
    /// Has, so Get is never tried on it.
    /// </summary>
    public override bool Matches(IBindingMetadata metadata) =>
        metadata.Has(GetType().FullName!) 
        && metadata.Get<InjectingAgentType>(GetType().FullName!) == _agentType;
}
