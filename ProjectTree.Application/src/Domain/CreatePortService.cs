/*
 * Builds a new, empty port from one of a device's connectors, picking a slot port or a
 * variable-count port by the connector's runtime type. The three public methods differ only in how
 * they find the connector: by id on the target, as a connector already in hand, or through a
 * modification's connector ids matched against a component. All three hand the connector to one
 * private factory. A failed lookup, more than one match, or an unknown connector type ends in
 * InvalidOperationException, and every port gets a new Guid.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using System;
using System.Linq;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.Application.Domain;

internal sealed class CreatePortService : ICreatePortService
{
    public Port<TComponent, TComponentSnapshot> CreateByConnectorId<TComponent, TComponentSnapshot>(string connectorId, DeviceTarget.DeviceTarget target)
        where TComponent : class, IComponent<TComponentSnapshot>
        where TComponentSnapshot : class, IComponentSnapshot<TComponent>
    {
        var connector = target.FindConnectorById(connectorId);

        // Match runs the factory when the target found the connector and throws when the lookup
        // came back empty.
        return connector.Match(CreatePortFromConnector<TComponent, TComponentSnapshot>,
            () => throw new InvalidOperationException());
    }

    /// <summary>
    /// Skips any lookup, so a missing connector can't make this fail; only an unknown connector
    /// type throws.
    /// </summary>
    public Port<TComponent, TComponentSnapshot> CreateByConnector<TComponent, TComponentSnapshot>(BaseConnector connector,
        DeviceTarget.DeviceTarget target)
        where TComponent : class, IComponent<TComponentSnapshot>
        where TComponentSnapshot : class, IComponentSnapshot<TComponent> =>
        CreatePortFromConnector<TComponent, TComponentSnapshot>(connector);

    public Port<TComponent, TComponentSnapshot> CreatePortBy<TComponent, TComponentSnapshot>(string modificationId, DeviceTarget.DeviceTarget target, Component component)
        where TComponent : class, IComponent<TComponentSnapshot>
        where TComponentSnapshot : class, IComponentSnapshot<TComponent>
    {
        // Keeps only the modification's connector ids that the component actually has and demands
        // exactly one. SingleOrDefault throws when several match, and when none match the null it
        // returns is turned into InvalidOperationException by the ?? operator. Unwrap takes the
        // finished port back out.
        return Some(target.GetConnectorIdsBy(modificationId))
            .Map(connectorIds => component.FindConnectorsBy(connectorIds).SingleOrDefault() ?? throw new InvalidOperationException())
            .Map(CreatePortFromConnector<TComponent, TComponentSnapshot>).Unwrap();
    }

    private static Port<TComponent, TComponentSnapshot> CreatePortFromConnector<TComponent, TComponentSnapshot>(BaseConnector connector)
        where TComponent : class, IComponent<TComponentSnapshot>
        where TComponentSnapshot : class, IComponentSnapshot<TComponent>
    {
        // A slot port starts with nothing connected (default). A var port starts with an empty
        // connection list, and its MaxCount wraps the mapped calculation strategy, so a connector
        // without a strategy passes an empty option instead of a number.
        return connector switch
        {
            SlotConnector slotConnector => new SlotPort<TComponent, TComponentSnapshot>(Guid.NewGuid(), default,
                slotConnector.AllowEmpty, slotConnector.ConnectionsGroup),
            VarConnector varConnector => VarPort<TComponent, TComponentSnapshot>.WithLimit(Guid.NewGuid(), varConnector.ConnectionsGroup, varConnector.AllowEmpty, [],
                new MaxCount(varConnector.CalculationStrategy.Map(calc => calc.MaxCount))),
            _ => throw new InvalidOperationException(),
        };
    }
}
