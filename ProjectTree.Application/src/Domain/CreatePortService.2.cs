/*
 * Builds ports for project components from a device target's connectors. A slot connector yields a
 * SlotPort, and a var connector yields a VarPort whose limit comes from the connector's
 * calculation strategy. The three entry points differ only in how they find the connector and its
 * compatible components: by connector id, by a connector already in hand, or by a modification
 * name and target component. Every port gets a new Guid on each call, so two calls for the same
 * connector produce distinct ports. An unknown connector type or a failed lookup throws
 * InvalidOperationException instead of returning a partial port.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

internal sealed class CreatePortService : ICreatePortService
{
    /// <summary>
    /// Looks the connector up by id on the target; compatible components are those the target lists
    /// for the connector's connections group.
    /// </summary>
    public Port<TComponent, TComponentSnapshot> CreateByConnectorId< TComponent, TComponentSnapshot>(string connectorId, DeviceTarget.DeviceTarget target) where TComponent : class, IComponent<TComponentSnapshot> where TComponentSnapshot : class, IComponentSnapshot<TComponent>
    {
        Option<BaseConnector> connectorOption = target.FindConnectorById(connectorId);

        return connectorOption.Match<Port<TComponent, TComponentSnapshot>>(
            connector =>
            {
                // Slot branch: copies AllowEmpty from the connector and gathers the compatible
                // components into a fresh list.
                if (connector is SlotConnector slotConnector)
                {
                    Guid uniqueId = Guid.NewGuid();
                    bool allowEmpty = slotConnector.AllowEmpty;

                    List<ConnectableComponent> compatibleComponents = [];
                    foreach (ConnectableComponent? component in target.FindConnectableComponents(slotConnector.ConnectionsGroup).Select(ConnectableComponent.From))
                    {
                        compatibleComponents.Add(component);
                    }


                    // The second constructor argument is passed as default, and the component list
                    // is copied into an FList.
                    return new SlotPort<TComponent, TComponentSnapshot>(uniqueId, default, allowEmpty, FList.CreateRange([.. compatibleComponents]));
                }
                else if (connector is VarConnector varConnector)
                {
                    Guid uniqueId = Guid.NewGuid();

                    string connectionsGroup = varConnector.ConnectionsGroup;
                    bool allowEmpty = varConnector.AllowEmpty;

                    List<ConnectableComponent> compatibleComponents = [];
                    // A var connector carries its connections group onto the port, unlike the slot
                    // branch where the group is used only for the lookup.
                    foreach (ConnectableComponent? component in target.FindConnectableComponents(varConnector.ConnectionsGroup).Select(ConnectableComponent.From))
                    {
                        compatibleComponents.Add(component);
                    }

                    // The fifth argument starts empty. Map keeps an absent calculation strategy
                    // absent, so the port gets no limit then; when a strategy exists, its MaxCount
                    // becomes the limit.
                    return VarPort<TComponent, TComponentSnapshot>.WithLimit(uniqueId, connectionsGroup, allowEmpty, FList.CreateRange([.. compatibleComponents]), [], varConnector.CalculationStrategy.Map(calc => calc.MaxCount));
                }
                else
                {
                    // Connector kinds other than slot and var are rejected.
                    throw new InvalidOperationException();
                }
            },
            () => throw new InvalidOperationException());
    }

    /// <summary>
    /// Same construction as CreateByConnectorId, but skips the lookup because the caller already
    /// holds the connector.
    /// </summary>
    public Port<TComponent, TComponentSnapshot> CreateByConnector<TComponent, TComponentSnapshot>(BaseConnector connector, DeviceTarget.DeviceTarget target) where TComponent : class, IComponent<TComponentSnapshot> where TComponentSnapshot : class, IComponentSnapshot<TComponent>
    {
        if (connector is SlotConnector slotConnector)
        {
            Guid uniqueId = Guid.NewGuid();
            bool allowEmpty = slotConnector.AllowEmpty; 
            
            List<ConnectableComponent> compatibleComponents = [];
            foreach (ConnectableComponent? component in target.FindConnectableComponents(slotConnector.ConnectionsGroup).Select(ConnectableComponent.From))
            {
                compatibleComponents.Add(component);
            }

            return new SlotPort<TComponent, TComponentSnapshot>(uniqueId, default, allowEmpty, FList.CreateRange([.. compatibleComponents]));
        }
        else if (connector is VarConnector varConnector)
        {
            Guid uniqueId = Guid.NewGuid();

            string connectionsGroup = varConnector.ConnectionsGroup;
            bool allowEmpty = varConnector.AllowEmpty; 
            
            List<ConnectableComponent> compatibleComponents = [];
            foreach (ConnectableComponent? component in target.FindConnectableComponents(varConnector.ConnectionsGroup).Select(ConnectableComponent.From))
            {
                compatibleComponents.Add(component);
            }

            return VarPort<TComponent, TComponentSnapshot>.WithLimit(uniqueId, connectionsGroup, allowEmpty, FList.CreateRange([.. compatibleComponents]), [], varConnector.CalculationStrategy.Map(calc => calc.MaxCount));
        }
        else
        {
            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Builds a port for a target component under a named modification. The compatible components
    /// come from the modification and connector id, not from a connections group.
    /// </summary>
    public Port<TComponent, TComponentSnapshot> CreatePortBy<TComponent, TComponentSnapshot>(string modificationName, DeviceTarget.DeviceTarget target, DeviceTarget.Component component) where TComponent : class, IComponent<TComponentSnapshot> where TComponentSnapshot : class, IComponentSnapshot<TComponent>
    {
        // The name match is exact and case-sensitive. No match throws through the null-coalescing
        // throw; more than one match makes SingleOrDefault itself throw InvalidOperationException.
        Modification modification = target.Modifications.SingleOrDefault(mod => string.Equals(mod.Name, modificationName)) ?? throw new InvalidOperationException();
        // The keys of the modification's connectable components are the identifiers used to pick
        // the component's connector.
        IEnumerable<string> identifiers = modification.ConnectableComponents.Keys;

        // Exactly one connector must match. None throws through the null-coalescing throw, and
        // several make SingleOrDefault throw.
        BaseConnector usedConnector = component.FindConnectorsBy(identifiers).SingleOrDefault() ?? throw new InvalidOperationException();

        // Select is deferred, so the lookup is only evaluated when the loops below enumerate it.
        IEnumerable<ConnectableComponent> componentToConnect = target.FindConnectableComponentsBy(modificationName, usedConnector.ConnectorId).Select(ConnectableComponent.From);

        if (usedConnector is SlotConnector slotConnector)
        {
            Guid uniqueId = Guid.NewGuid();
            bool allowEmpty = slotConnector.AllowEmpty;

            List<ConnectableComponent> compatibleComponents = [];
            foreach (ConnectableComponent? componentInner in componentToConnect)
            {
                compatibleComponents.Add(componentInner);
            }
            return new SlotPort<TComponent, TComponentSnapshot>(uniqueId, default, allowEmpty, FList.CreateRange([.. compatibleComponents]));
        }
        else if (usedConnector is VarConnector varConnector)
        {
            Guid uniqueId = Guid.NewGuid();

            string connectionsGroup = varConnector.ConnectionsGroup;
            bool allowEmpty = varConnector.AllowEmpty; 
            
            List<ConnectableComponent> compatibleComponents = [];
            foreach (ConnectableComponent? componentInner in componentToConnect)
            {
                compatibleComponents.Add(componentInner);
            }

            return VarPort<TComponent, TComponentSnapshot>.WithLimit(uniqueId, connectionsGroup, allowEmpty, FList.CreateRange([.. compatibleComponents]), [], varConnector.CalculationStrategy.Map(calc => calc.MaxCount));
        }
        else
        {
            throw new InvalidOperationException();
        }
    }
}
